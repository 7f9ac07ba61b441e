using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ICCapture.Net
{
    /// <summary>
    /// Rotating, flipping and saving of snapped images.
    /// </summary>
    public static class ImageUtil
    {
        /// <summary>
        /// Returns a new bitmap: src rotated clockwise by angle (taken in quarter turns, rounded),
        /// then mirrored top to bottom (vflip) and left to right (hflip). A null src gives null.
        /// </summary>
        public static Bitmap TransformBitmap(Bitmap src, float angle, bool vflip, bool hflip)
        {
            if (src == null)
                return null;

            // One RotateFlip call: RotateFlipType is quarter turns + 4 for a left-right flip, and a
            // top-bottom flip is a half turn with a left-right flip.
            int quarterTurns = ((int)Math.Round(angle / 90f) % 4 + 4) % 4;
            if (vflip)
            {
                quarterTurns = (quarterTurns + 2) % 4;
                hflip = !hflip;
            }

            // Clone, not new Bitmap(src): under Mono's libgdiplus a flip without a turn is lost on
            // a bitmap made by drawing.
            var result = src.Clone(new Rectangle(0, 0, src.Width, src.Height), PixelFormat.Format32bppArgb);
            result.RotateFlip((RotateFlipType)(quarterTurns + (hflip ? 4 : 0)));
            return result;
        }

        /// <summary>
        /// The encoder follows the extension: .jpg/.jpeg (with the given quality, 0-100), .png,
        /// .bmp, .tif/.tiff. Any other extension throws UnknownImageFormatException; file errors
        /// come out as IOException.
        /// </summary>
        public static void SaveImage(Bitmap image, string filename, int jpegQuality)
        {
            ImageFormat format;
            EncoderParameters parameters = null;
            switch (Path.GetExtension(filename).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    format = ImageFormat.Jpeg;
                    parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)jpegQuality);
                    break;
                case ".png":
                    format = ImageFormat.Png;
                    break;
                case ".bmp":
                    format = ImageFormat.Bmp;
                    break;
                case ".tif":
                case ".tiff":
                    format = ImageFormat.Tiff;
                    break;
                default:
                    throw new UnknownImageFormatException(filename);
            }

            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid);
            using (var stream = File.Create(filename))
            {
                image.Save(stream, codec, parameters);
            }
        }

        /// <summary>
        /// The file extension, with its dot, that SaveImage takes for a sequence image format.
        /// </summary>
        public static string ExtensionFromImageFormat(ImageFileFormat format)
        {
            switch (format)
            {
                case ImageFileFormat.Png:
                    return ".png";
                case ImageFileFormat.Bmp:
                    return ".bmp";
                case ImageFileFormat.Tiff:
                    return ".tif";
                default:
                    return ".jpg";
            }
        }
    }
}
