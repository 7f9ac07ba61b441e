using BRARERIX.Image;
using ImageSource;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// Demosaicing of Bayer raw frames to RGB after the source's Bayer format: a Y800 frame of a
    /// colour source (BayerFormat other than MONO) becomes an RGB32 frame by bilinear
    /// interpolation; other frames pass unchanged.
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class DeBayerFilter : IImageTransform
    {
        public bool Enabled { get; set; }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            var source = parameters == null ? null : parameters.Source;
            if (source == null)
                source = FilterList.Source;
            if (source == null)
                return image;
            return Demosaic(image, source.BayerFormat);
        }

        /// <summary>
        /// The Y800 Bayer frame as RGB32; the frame itself when it is no Y800 frame or the format
        /// is MONO. The first row in memory (Y800 is top-down) starts the pattern. Each colour of a
        /// pixel is the mean of that colour's samples in the pixel's 3x3 neighbourhood, its own
        /// colour is its own sample.
        /// </summary>
        public static ImageDescriptor Demosaic(ImageDescriptor image, BayerFormat format)
        {
            if (image.Type != ImageType.Y800 || format == BayerFormat.MONO)
                return image;

            string pattern = format.ToString();
            int w = image.Width, h = image.Height;
            var raw = FilterUtil.GetBytes(image);
            var rgb = new byte[w * h * 4];
            var sum = new int[3];
            var count = new int[3];
            for (int y = 0; y < h; y++)
            {
                // RGB32 rows are bottom-up.
                int dst = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, dst += 4)
                {
                    sum[0] = sum[1] = sum[2] = 0;
                    count[0] = count[1] = count[2] = 0;
                    for (int yy = y - 1; yy <= y + 1; yy++)
                    {
                        if (yy < 0 || yy >= h)
                            continue;
                        for (int xx = x - 1; xx <= x + 1; xx++)
                        {
                            if (xx < 0 || xx >= w)
                                continue;
                            int c = Channel(pattern[(yy & 1) * 2 + (xx & 1)]);
                            sum[c] += raw[yy * w + xx];
                            count[c]++;
                        }
                    }
                    int own = Channel(pattern[(y & 1) * 2 + (x & 1)]);
                    for (int c = 0; c < 3; c++)
                    {
                        if (c == own)
                            rgb[dst + c] = raw[y * w + x];
                        else
                            rgb[dst + c] = count[c] > 0 ? (byte)(sum[c] / count[c]) : (byte)0;
                    }
                    rgb[dst + 3] = 255;
                }
            }
            return FilterUtil.Create(ImageType.RGB32, w, h, rgb, image.ID);
        }

        /// <summary>
        /// The byte of a colour in an RGB32 pixel (B, G, R, A).
        /// </summary>
        private static int Channel(char colour)
        {
            return colour == 'B' ? 0 : colour == 'G' ? 1 : 2;
        }
    }
}
