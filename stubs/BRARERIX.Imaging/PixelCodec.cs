// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Writes and reads rows of the pixel formats (see PixelFormatInfo) from and to 16-bit
    /// R, G, B triples.
    /// </summary>
    internal static unsafe class PixelCodec
    {
        /// <summary>
        /// Writes one row. A grey format gets the luminance, or with a mosaic ("RGGB", ...) the
        /// colour sample of the Bayer cell; the cell is chosen by the row's place in memory.
        /// </summary>
        public static void Encode(ushort[] rgb, int width, PixelFormatInfo format, byte* row, string mosaic, int memoryRow)
        {
            fixed (ushort* p = rgb)
            {
                ushort* s = p;
                switch (format.BytesPerPixel)
                {
                    case 1:
                    case 2:
                        bool wide = format.BytesPerPixel == 2;
                        for (int x = 0; x < width; x++, s += 3)
                        {
                            uint v;
                            if (mosaic != null)
                            {
                                char c = mosaic[(memoryRow & 1) * 2 + (x & 1)];
                                v = c == 'R' ? s[0] : c == 'G' ? s[1] : s[2];
                            }
                            else
                            {
                                v = Luma(s[0], s[1], s[2]);
                            }
                            if (wide)
                                ((ushort*)row)[x] = (ushort)v;
                            else
                                row[x] = (byte)(v >> 8);
                        }
                        break;
                    case 3:
                        for (int x = 0; x < width; x++, s += 3, row += 3)
                        {
                            row[0] = (byte)(s[2] >> 8);
                            row[1] = (byte)(s[1] >> 8);
                            row[2] = (byte)(s[0] >> 8);
                        }
                        break;
                    case 4:
                        for (int x = 0; x < width; x++, s += 3, row += 4)
                        {
                            row[0] = (byte)(s[2] >> 8);
                            row[1] = (byte)(s[1] >> 8);
                            row[2] = (byte)(s[0] >> 8);
                            row[3] = 255;
                        }
                        break;
                    default:
                        ushort* w = (ushort*)row;
                        for (int x = 0; x < width; x++, s += 3, w += 4)
                        {
                            w[0] = s[2];
                            w[1] = s[1];
                            w[2] = s[0];
                            w[3] = 65535;
                        }
                        break;
                }
            }
        }

        /// <summary>Reads one row into R, G, B triples (grey formats give equal samples).</summary>
        public static void Decode(byte* row, int width, PixelFormatInfo format, ushort[] rgb)
        {
            fixed (ushort* p = rgb)
            {
                ushort* d = p;
                for (int x = 0; x < width; x++, d += 3)
                {
                    switch (format.BytesPerPixel)
                    {
                        case 1:
                            d[0] = d[1] = d[2] = (ushort)(row[x] * 257);
                            break;
                        case 2:
                            d[0] = d[1] = d[2] = ((ushort*)row)[x];
                            break;
                        case 3:
                        case 4:
                            byte* b = row + x * format.BytesPerPixel;
                            d[0] = (ushort)(b[2] * 257);
                            d[1] = (ushort)(b[1] * 257);
                            d[2] = (ushort)(b[0] * 257);
                            break;
                        default:
                            ushort* w = (ushort*)row + x * 4;
                            d[0] = w[2];
                            d[1] = w[1];
                            d[2] = w[0];
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Converts a frame into another of the same size and another format, flipping the row
        /// order when the two formats store their rows differently.
        /// </summary>
        public static void Convert(IFrame src, IFrame dest)
        {
            var from = src.FrameType.Info;
            var to = dest.FrameType.Info;
            int width = src.FrameType.Width;
            var rgb = new ushort[width * 3];
            byte* s = (byte*)src.GetIntPtr();
            byte* d = (byte*)dest.GetIntPtr();
            int height = src.FrameType.Height;
            for (int y = 0; y < height; y++)
            {
                int destRow = from.BottomUp == to.BottomUp ? y : height - 1 - y;
                Decode(s + (long)y * width * from.BytesPerPixel, width, from, rgb);
                Encode(rgb, width, to, d + (long)destRow * width * to.BytesPerPixel, null, destRow);
            }
        }

        public static uint Luma(uint r, uint g, uint b)
        {
            return (r * 19595 + g * 38470 + b * 7471 + 32768) >> 16;
        }
    }
}
