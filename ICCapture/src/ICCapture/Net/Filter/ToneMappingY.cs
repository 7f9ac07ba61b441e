using System;
using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// Tone mapping of 16-bit (Y16) frames to 8 bits (Y800): the frame's range is stretched
    /// to 0..1 and bent by a power curve; other frames pass unchanged.
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class ToneMappingY : IImageTransform
    {
        /// <summary>
        /// The default of the ToneMapping property's intensity element.
        /// </summary>
        public const double DefaultIntensity = 1.5;

        public bool Enabled { get; set; }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            return Map(image, FilterPipelineManager.ToneMappingIntensity);
        }

        /// <summary>
        /// The Y16 frame as Y800. The darkest sample becomes 0 and the brightest 255; in between
        /// a sample's place x in that range gives 255 * x^(2^-intensity), so intensity 0 is a
        /// linear stretch and higher intensities lift the dark parts.
        /// </summary>
        public static ImageDescriptor Map(ImageDescriptor image, double intensity)
        {
            if (image.Type != ImageType.Y16)
                return image;

            var raw = FilterUtil.GetBytes(image);
            int n = image.Width * image.Height;
            int min = ushort.MaxValue, max = 0;
            for (int i = 0; i < n; i++)
            {
                int v = raw[2 * i] | raw[2 * i + 1] << 8;
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }

            double exponent = Math.Pow(2, -intensity);
            double range = Math.Max(1, max - min);
            var lut = new byte[max - min + 1];
            for (int i = 0; i < lut.Length; i++)
                lut[i] = FilterUtil.Clamp(255 * Math.Pow(i / range, exponent));

            var mapped = new byte[n];
            for (int i = 0; i < n; i++)
                mapped[i] = lut[(raw[2 * i] | raw[2 * i + 1] << 8) - min];
            return FilterUtil.Create(ImageType.Y800, image.Width, image.Height, mapped, image.ID);
        }
    }
}
