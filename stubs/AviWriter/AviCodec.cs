// Stand-in for the AviWriter library (AVI files written through Video for Windows): a codec
// that is really implemented in managed code (uncompressed RGB24 DIB frames or Motion JPEG).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AviWriter
{
    /// <summary>
    /// A video codec chosen by name. Its one setting, the quality, can be edited (Motion JPEG),
    /// saved to and loaded from a file.
    /// </summary>
    public class AviCodec : IDisposable
    {
        /// <summary>
        /// The raw grey, 32-bit and 16-bit layouts come first in the list; the plug-in offers
        /// AvailableCodecs.Skip(3), so they are never chosen and make no codec.
        /// </summary>
        private static readonly string[] RawLayouts = { "Uncompressed Y800", "Uncompressed RGB32", "Uncompressed RGB555" };

        /// <summary>
        /// Name, FourCC of the stream handler and bits per pixel (0 = Motion JPEG).
        /// </summary>
        private static readonly Tuple<string, string, int>[] Codecs =
        {
            Tuple.Create("Motion JPEG", "MJPG", 0),
            Tuple.Create("Uncompressed RGB24", "DIB ", 24),
        };

        public static IEnumerable<string> AvailableCodecs
        {
            get { return RawLayouts.Concat(Codecs.Select(c => c.Item1)); }
        }

        public string Name { get; private set; }

        /// <summary>
        /// FourCC of the stream handler.
        /// </summary>
        internal string FourCC { get; private set; }

        /// <summary>
        /// Bits per pixel of the raw layout (24); 0 for Motion JPEG.
        /// </summary>
        internal int BitCount { get; private set; }

        /// <summary>
        /// JPEG quality 1..100.
        /// </summary>
        internal int Quality { get; set; } = 85;

        /// <summary>
        /// Throws ArgumentException for a name that is not in AvailableCodecs.
        /// </summary>
        public AviCodec(string name)
        {
            var codec = Codecs.FirstOrDefault(c => c.Item1 == name);
            if (codec == null)
                throw new ArgumentException("Unknown codec: " + name);
            Name = codec.Item1;
            FourCC = codec.Item2;
            BitCount = codec.Item3;
        }

        public bool HasDialog
        {
            get { return BitCount == 0; }
        }

        /// <summary>
        /// Lets the user edit the quality; true when accepted. The parent handle is not used.
        /// </summary>
        public bool ShowDialog(IntPtr hwndParent)
        {
            if (!HasDialog)
                return false;
            using (var dlg = new AviCodecDialog(Name, Quality))
            {
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                Quality = dlg.Quality;
                return true;
            }
        }

        public void Save(string path)
        {
            File.WriteAllText(path, Quality.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Throws when the file cannot be read or holds no quality in 1..100.
        /// </summary>
        public void Load(string path)
        {
            int quality = int.Parse(File.ReadAllText(path).Trim(), CultureInfo.InvariantCulture);
            if (quality < 1 || quality > 100)
                throw new InvalidDataException("Quality out of range: " + quality);
            Quality = quality;
        }

        /// <summary>
        /// The BITMAPINFOHEADER of the stream format.
        /// </summary>
        internal byte[] GetFormat(int width, int height)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            int bits = BitCount == 0 ? 24 : BitCount;
            w.Write(40);
            w.Write(width);
            w.Write(height);
            w.Write((short)1);
            w.Write((short)bits);
            w.Write(BitCount == 0 ? AviFile.FourCCValue("MJPG") : 0);
            w.Write(Stride(width, bits) * height);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            return ms.ToArray();
        }

        /// <summary>
        /// Encodes a top-down BGRA frame of width x height pixels.
        /// </summary>
        internal byte[] Encode(byte[] bgra, int width, int height)
        {
            if (BitCount == 0)
                return EncodeJpeg(bgra, width, height);

            int stride = Stride(width, BitCount);
            var dib = new byte[stride * height];
            for (int y = 0; y < height; y++)
            {
                // DIB rows are stored bottom-up.
                int d = (height - 1 - y) * stride;
                for (int x = 0, s = y * width * 4; x < width; x++, s += 4)
                {
                    dib[d++] = bgra[s];
                    dib[d++] = bgra[s + 1];
                    dib[d++] = bgra[s + 2];
                }
            }
            return dib;
        }

        private byte[] EncodeJpeg(byte[] bgra, int width, int height)
        {
            using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppRgb))
            {
                var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                for (int y = 0; y < height; y++)
                    Marshal.Copy(bgra, y * width * 4, data.Scan0 + y * data.Stride, width * 4);
                bmp.UnlockBits(data);

                var encoder = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Quality);
                var ms = new MemoryStream();
                bmp.Save(ms, encoder, parameters);
                return ms.ToArray();
            }
        }

        private static int Stride(int width, int bits)
        {
            return (width * bits + 31) / 32 * 4;
        }

        public void Dispose()
        {
        }
    }
}
