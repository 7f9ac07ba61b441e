/*
 * Converts images between pixel formats: packed RGB at 24, 32, 64 and 128 bits per pixel, packed
 * and planar YUV, and 8-bit, 16-bit and float greyscale. Each converter is a static method with
 * the signature (destination, source). Each is tagged with ColorConvertFunction, naming source
 * type, destination type and optimization level, so several implementations of one pair sit side
 * by side. The CSharp-level methods walk the source pixel by pixel through raw pointers. The C,
 * SSE2 and SSE4_1 methods hand the buffers to NativeFilterImpl.dll through NativeMethods. The
 * destination must already be allocated, since the managed loops are bounded only by the source
 * Width and Height.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;


namespace BRARERIX.Image
{
    /// <summary>
    /// In packed images, pixel (x, y) starts at BytePtr + Stride*y + x*bytesPerPixel. Planar YUV
    /// images instead hold three planes of Width*Height samples back to back, in Y, U, V order,
    /// with rows packed Width samples apart and Stride not used. Many managed converters mirror
    /// vertically, mapping source row i to destination row Height-1-i; each method notes whether it
    /// does.
    /// </summary>
    class ColorConvertImpl
    {
        /// <summary>
        /// Factor that maps a 16-bit sample onto 0.0 to 1.0, so 65535 becomes 1.0 and 32768 about
        /// 0.50001. Convert_Y16_to_Y16F multiplies by it, while Convert_RGB64_to_RGB128 divides by
        /// 65535 directly.
        /// </summary>
        private const float scaleToFloat = (1.0F / 65535);

        /// <summary>
        /// Takes conv_to_yuv's Y as an 8-bit value and widens it to 16 bits by multiplying by 256,
        /// so Y 200 becomes 51200 and the top value 255 becomes 65280, not 65535. Rows are
        /// mirrored: destination row i is read from source row Height-1-i.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.Y16, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB32_to_Y16_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * (src_data.Height - 1 - i);
                ushort* dstLine = (ushort*)(dstPtr + dest_data.Stride * i);
                for (int j = 0; j < src_data.Width; j++)
                {
                    // Source pixels are 4 bytes, so pixel j starts j*4 bytes into the row, e.g.
                    // byte 40 for pixel 10.
                    var rgb = ColorRGB.FromRGB32(srcLine + j * 4);
                    dstLine[j] = (ushort)(Algorithm.conv_to_yuv(rgb).Y * 256);
                }
            }
        }

        /// <summary>
        /// 16-bit-per-channel variant. Each source pixel is four ushorts, and conv_rgb64_to_yuv64
        /// gives Y already on the 16-bit scale, so it is stored without the ×256 widening of the
        /// RGB32 path. Rows are mirrored as in the RGB32 version.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB64, ImageType.Y16, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB64_to_Y16_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                // The row address is computed in bytes from Stride before the cast, because Stride
                // counts bytes. Only then is pixel j indexed in ushort units, j*4 ushorts or 8
                // bytes per pixel.
                ushort* srcLine = (ushort*)(srcPtr + src_data.Stride * (src_data.Height - 1 - i));
                ushort* dstLine = (ushort*)(dstPtr + dest_data.Stride * i);
                for (int j = 0; j < src_data.Width; j++)
                {
                    var rgb = ColorRGB.FromRGB64(srcLine + j * 4);
                    dstLine[j] = (ushort)Algorithm.conv_rgb64_to_yuv64(rgb).Y;
                }
            }
        }

        /// <summary>
        /// Drops the fourth byte of each pixel and packs rows at 3 bytes per pixel, written blue,
        /// green, red. Destination row i comes from source row Height-1-i, and the destination
        /// Stride must be at least Width*3.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.RGB24, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB32_to_RGB24_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * (src_data.Height - 1 - i);
                byte* dstLine = dstPtr + dest_data.Stride * i;
                for (int j = 0; j < src_data.Width; j++)
                {
                    var rgb = ColorRGB.FromRGB32(srcLine + j * 4);
                    // Three bytes per destination pixel: pixel 10 fills bytes 30, 31 and 32 of the
                    // row.
                    int index = j * 3;
                    dstLine[index] = (byte)rgb.B;
                    dstLine[index + 1] = (byte)rgb.G;
                    dstLine[index + 2] = (byte)rgb.R;
                }
            }
        }

        /// <summary>
        /// Widens 3-byte pixels to 4-byte ones by reading each through FromRGB32 and writing it
        /// with Store, mirroring rows as the RGB32→RGB24 method does.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB24, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB24_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * (src_data.Height - 1 - i);
                byte* dstLine = dstPtr + dest_data.Stride * i;
                for (int j = 0; j < src_data.Width; j++)
                {
                    // The source step is 3 bytes and the destination step 4, so pixel 10 is read
                    // at byte 30 and written at byte 40.
                    var rgb = ColorRGB.FromRGB32(srcLine + j * 3);
                    rgb.Store(dstLine + j * 4);
                }
            }
        }

        /// <summary>
        /// Converts each pixel with conv_to_yuv and stores it as a 4-byte packed YUV pixel. Here
        /// the mirroring is done on the write side: source row i goes to destination row
        /// Height-1-i, computed from the destination's Height.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV32, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB32_to_YUV_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * i;
                byte* dstLine = dstPtr + dest_data.Stride * (dest_data.Height - i - 1);
                for (int j = 0; j < src_data.Width; j++)
                {
                    ColorRGB rgb = ColorRGB.FromRGB32(srcLine + j * 4);
                    ColorYUV yuv = Algorithm.conv_to_yuv(rgb);
                    yuv.Store(dstLine + j * 4);
                }
            }
        }

        /// <summary>
        /// Splits each pixel's Y, U and V into three byte planes of Width*Height bytes each. For
        /// 640x480 the U plane starts 307200 bytes in and V 614400 bytes in. Source rows are read
        /// mirrored. Plane rows are addressed at Width, not Stride, so the destination must have no
        /// row padding.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV8planar, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB32_to_YUV8planar_csharp(ImageData dest_data, ImageData src_data)
        {
            // Plane offsets come from the destination's dimensions while the loops use the
            // source's, so both images need the same Width and Height.
            var planarSize = dest_data.Width * dest_data.Height;
            byte* srcPtr = src_data.BytePtr;
            byte* yPtr = dest_data.BytePtr;
            byte* uPtr = yPtr + planarSize;
            byte* vPtr = uPtr + planarSize;
            for (int y = 0; y < src_data.Height; y++)
            {
                byte* srcLine = srcPtr + src_data.Stride * (src_data.Height - y - 1);
                byte* yLine = yPtr + dest_data.Width * y;
                byte* uLine = uPtr + dest_data.Width * y;
                byte* vLine = vPtr + dest_data.Width * y;
                for (int x = 0; x < src_data.Width; x++)
                {
                    ColorRGB rgb = ColorRGB.FromRGB32(srcLine + x * 4);
                    ColorYUV yuv = Algorithm.conv_to_yuv(rgb);
                    yLine[x] = (byte)yuv.Y;
                    uLine[x] = (byte)yuv.U;
                    vLine[x] = (byte)yuv.V;
                }
            }

        }

        /// <summary>
        /// Deinterleaves packed 4-byte YUV pixels, read through ColorYUV.FromYUV, into the three
        /// byte planes. Rows keep their order, with no mirroring.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV32, ImageType.YUV8planar, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_YUV32_to_YUV8planar_csharp(ImageData dest_data, ImageData src_data)
        {
            var planarSize = dest_data.Width * dest_data.Height;
            byte* srcPtr = src_data.BytePtr;
            byte* yPtr = dest_data.BytePtr;
            byte* uPtr = yPtr + planarSize;
            byte* vPtr = uPtr + planarSize;
            for (int y = 0; y < src_data.Height; y++)
            {
                byte* srcLine = srcPtr + src_data.Stride * y;
                byte* yLine = yPtr + dest_data.Width * y;
                byte* uLine = uPtr + dest_data.Width * y;
                byte* vLine = vPtr + dest_data.Width * y;
                for (int x = 0; x < src_data.Width; x++)
                {
                    var yuv = ColorYUV.FromYUV(srcLine + x * 4);
                    yLine[x] = (byte)yuv.Y;
                    uLine[x] = (byte)yuv.U;
                    vLine[x] = (byte)yuv.V;
                }
            }
        }

        /// <summary>
        /// Copies each luma byte into the Y plane and fills U and V with 128, the midpoint of the
        /// byte range, which in the offset-128 chroma convention means no colour. Rows keep their
        /// order.
        /// </summary>
        [ColorConvertFunction(ImageType.Y800, ImageType.YUV8planar, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_Y800_to_YUV8planar_csharp(ImageData dest_data, ImageData src_data)
        {
            var planarSize = dest_data.Width * dest_data.Height;
            byte* srcPtr = src_data.BytePtr;
            byte* yPtr = dest_data.BytePtr;
            byte* uPtr = yPtr + planarSize;
            byte* vPtr = uPtr + planarSize;
            for (int y = 0; y < src_data.Height; y++)
            {
                // yLine points into the source image, stepped by its Stride. yPlane, uPlane and
                // vPlane are the destination plane rows, stepped by Width.
                byte* yLine = srcPtr + src_data.Stride * y;
                byte* yPlane = yPtr + dest_data.Width * y;
                byte* uPlane = uPtr + dest_data.Width * y;
                byte* vPlane = vPtr + dest_data.Width * y;
                for (int x = 0; x < src_data.Width; x++)
                {
                    yPlane[x] = yLine[x];
                    uPlane[x] = 128;
                    vPlane[x] = 128;
                }
            }
        }
        /// <summary>
        /// Only the leading Y plane is read. The call gets the source width and height, so the U
        /// and V planes behind it are never touched. The source width appears twice, in line with
        /// planar rows being packed Width bytes apart.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV8planar, ImageType.Y800, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_YUV8planar_to_Y800_csharp(ImageData dest_data, ImageData src_data)
        {
            ColorConversion.CopyByLines(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Width, src_data.Height, src_data.Width);
        }

        /// <summary>
        /// Keeps only luma: conv_to_yuv's Y is narrowed to one byte per pixel, with source rows
        /// read mirrored. It follows the same path as RGB32→Y16 without the ×256 widening.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.Y800, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB32_to_Y800_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;

            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * (src_data.Height - 1 - i);
                byte* dstLine = dstPtr + dest_data.Stride * i;
                for (int j = 0; j < src_data.Width; j++)
                {
                    var rgb = ColorRGB.FromRGB32(srcLine + j * 4);
                    dstLine[j] = (byte)Algorithm.conv_to_yuv(rgb).Y;
                }
            }
        }

        /// <summary>
        /// Produces three 16-bit planes from 8-bit YUV by widening each component ×256, so U 128
        /// becomes 32768. planarSize counts bytes (W*H*2): for 640x480, U starts at byte 614400 and
        /// V at 1228800. Source rows are read mirrored.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV16planar, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_RGB32_to_YUV16planar_csharp(ImageData dest_data, ImageData src_data)
        {
            var planarSize = dest_data.Width * dest_data.Height * 2;
            byte* srcPtr = src_data.BytePtr;
            // The Y plane is Ptr cast straight to ushort*. U and V are offset on BytePtr, because
            // planarSize counts bytes; adding it to a ushort* would skip twice as far.
            ushort* yPtr = (ushort*)dest_data.Ptr;
            ushort* uPtr = (ushort*)(dest_data.BytePtr + planarSize);
            ushort* vPtr = (ushort*)(dest_data.BytePtr + planarSize + planarSize);

            for (int y = 0; y < src_data.Height; y++)
            {
                byte* srcLine = srcPtr + src_data.Stride * (src_data.Height - y - 1);
                // yPtr is a ushort*, so adding Width*y moves Width*y samples, which is 2*Width*y
                // bytes.
                ushort* yLine = yPtr + dest_data.Width * y;
                ushort* uLine = uPtr + dest_data.Width * y;
                ushort* vLine = vPtr + dest_data.Width * y;
                for (int x = 0; x < src_data.Width; x++)
                {
                    ColorRGB rgb = ColorRGB.FromRGB32(srcLine + x * 4);
                    ColorYUV yuv = Algorithm.conv_to_yuv(rgb);
                    yLine[x] = (ushort)(yuv.Y * 256);
                    uLine[x] = (ushort)(yuv.U * 256);
                    vLine[x] = (ushort)(yuv.V * 256);
                }
            }
        }

        /// <summary>
        /// 16-bit source: the conv_rgb64_to_yuv64 results are stored as they are, without widening.
        /// The plane layout and row mirroring match the RGB32→YUV16planar method.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB64, ImageType.YUV16planar, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_RGB64_to_YUV16planar_csharp(ImageData dest_data, ImageData src_data)
        {
            var planarSize = dest_data.Width * dest_data.Height * 2;
            byte* srcPtr = src_data.BytePtr;
            ushort* yPtr = (ushort*)dest_data.Ptr;
            ushort* uPtr = (ushort*)(dest_data.BytePtr + planarSize);
            ushort* vPtr = (ushort*)(dest_data.BytePtr + planarSize + planarSize);

            for (int y = 0; y < src_data.Height; y++)
            {
                ushort* srcLine = (ushort*)(srcPtr + src_data.Stride * (src_data.Height - y - 1));
                ushort* yLine = yPtr + dest_data.Width * y;
                ushort* uLine = uPtr + dest_data.Width * y;
                ushort* vLine = vPtr + dest_data.Width * y;
                for (int x = 0; x < src_data.Width; x++)
                {
                    ColorRGB rgb = ColorRGB.FromRGB64(srcLine + x * 4);
                    ColorYUV yuv = Algorithm.conv_rgb64_to_yuv64(rgb);
                    yLine[x] = (ushort)yuv.Y;
                    uLine[x] = (ushort)yuv.U;
                    vLine[x] = (ushort)yuv.V;
                }
            }
        }

        /// <summary>
        /// Reads the three 16-bit planes and keeps the high byte of each sample by dividing by 256,
        /// so 51200 becomes 200 and 255 becomes 0. It converts with conv_to_rgb and writes 4-byte
        /// pixels. Mirroring is on the write side: source row y lands in destination row
        /// Height-1-y.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_YUV16planar_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            // Offsets come from the source's dimensions here, since the source is the planar
            // image.
            var planarSize = src_data.Width * src_data.Height * 2;
            var dstPtr = dest_data.BytePtr;
            ushort* yPtr = (ushort*)src_data.Ptr;
            ushort* uPtr = (ushort*)(src_data.BytePtr + planarSize);
            // planarSize*2 bytes skips both the Y plane and the U plane.
            ushort* vPtr = (ushort*)(src_data.BytePtr + (planarSize * 2));
            for (int y = 0; y < src_data.Height; y++)
            {
                ushort* yLine = yPtr + src_data.Width * y;
                ushort* uLine = uPtr + src_data.Width * y;
                ushort* vLine = vPtr + src_data.Width * y;
                byte* dstLine = dstPtr + dest_data.Stride * (dest_data.Height - y - 1);
                for (int x = 0; x < src_data.Width; x++)
                {
                    ColorYUV yuv = new ColorYUV { Y = (byte)(yLine[x] / 256), U = (byte)(uLine[x] / 256), V = (byte)(vLine[x] / 256) };
                    Algorithm.conv_to_rgb(yuv).Store(dstLine + x * 4);
                }
            }
        }

        /// <summary>
        /// Samples go to conv_to_rgb64 at full precision, and each result is stored as four ushorts
        /// per pixel. Rows are mirrored on the write side.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB64, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_YUV16planar_to_RGB64_csharp(ImageData dest_data, ImageData src_data)
        {
            var planarSize = src_data.Width * src_data.Height * 2;
            var dstPtr = dest_data.BytePtr;
            ushort* yPtr = (ushort*)src_data.Ptr;
            ushort* uPtr = (ushort*)(src_data.BytePtr + planarSize);
            ushort* vPtr = (ushort*)(src_data.BytePtr + (planarSize * 2));
            for (int y = 0; y < src_data.Height; y++)
            {
                ushort* yLine = yPtr + src_data.Width * y;
                ushort* uLine = uPtr + src_data.Width * y;
                ushort* vLine = vPtr + src_data.Width * y;
                // The row address is computed in bytes from Stride before the ushort* cast, so
                // Store at x*4 steps 8 bytes per pixel.
                ushort* dstLine = (ushort*)(dstPtr + dest_data.Stride * (dest_data.Height - y - 1));
                for (int x = 0; x < src_data.Width; x++)
                {
                    // The 16-bit samples are used whole, as conv_to_rgb64 expects 16-bit values.
                    ColorYUV yuv = new ColorYUV { Y = yLine[x], U = uLine[x], V = vLine[x] };
                    Algorithm.conv_to_rgb64(yuv).Store(dstLine + x * 4);
                }
            }
        }

        /// <summary>
        /// Converts packed 4-byte YUV pixels to RGB32 one at a time with conv_to_rgb. Source row i
        /// is written to destination row Height-1-i.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV32, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_YUV32_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * i;
                byte* dstLine = dstPtr + dest_data.Stride * (dest_data.Height - 1 - i);
                for (int j = 0; j < src_data.Width; j++)
                {
                    var yuv = ColorYUV.FromYUV(srcLine + j * 4);
                    Algorithm.conv_to_rgb(yuv).Store(dstLine + j * 4);
                }
            }
        }

        /// <summary>
        /// Builds a ColorYUV from one byte of each plane per pixel and converts it with
        /// conv_to_rgb. Plane offsets come from the source's dimensions, and rows are mirrored on
        /// the write side.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV8planar, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_YUV8planar_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            var planarSize = src_data.Width * src_data.Height;
            var srcPtr = src_data.BytePtr;
            var yPtr = srcPtr;
            var uPtr = srcPtr + planarSize;
            var vPtr = srcPtr + planarSize * 2;
            var dstPtr = dest_data.BytePtr;

            for (int y = 0; y < src_data.Height; y++)
            {
                byte* yLine = yPtr + src_data.Width * y;
                byte* uLine = uPtr + src_data.Width * y;
                byte* vLine = vPtr + src_data.Width * y;
                byte* dstLine = dstPtr + dest_data.Stride * (dest_data.Height - y - 1);
                for (int x = 0; x < src_data.Width; x++)
                {
                    var yuv = new ColorYUV(yLine[x], uLine[x], vLine[x]);
                    Algorithm.conv_to_rgb(yuv).Store(dstLine + x * 4);
                }
            }
        }

        /// <summary>
        /// Interleaves the three byte planes into packed 4-byte YUV pixels without mirroring.
        /// Destination rows are stepped by its Stride, while source plane rows are stepped by
        /// Width.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV8planar, ImageType.YUV32, Algorithm.OptimizationLevel.CSharp)]
        internal unsafe static void Convert_YUV8planar_to_YUV32_csharp(ImageData dest_data, ImageData src_data)
        {
            var planarSize = src_data.Width * src_data.Height;
            byte* srcPtr = src_data.BytePtr;
            byte* yPtr = srcPtr;
            byte* uPtr = yPtr + planarSize;
            byte* vPtr = uPtr + planarSize;
            var dstPtr = dest_data.BytePtr;

            for (int y = 0; y < src_data.Height; y++)
            {
                byte* yLine = yPtr + src_data.Width * y;
                byte* uLine = uPtr + src_data.Width * y;
                byte* vLine = vPtr + src_data.Width * y;
                byte* dstLine = dstPtr + dest_data.Stride * y;
                for (int x = 0; x < src_data.Width; x++)
                {
                    ColorYUV yuv = new ColorYUV(yLine[x], uLine[x], vLine[x]);
                    yuv.Store(dstLine + x * 4);
                }
            }
        }

        /// <summary>
        /// Copies each grey byte into the first three bytes of a 4-byte pixel, giving equal R, G
        /// and B. The fourth byte is not written and keeps whatever the buffer held. Source rows
        /// are read mirrored.
        /// </summary>
        [ColorConvertFunction(ImageType.Y800, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y800_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * (src_data.Height - 1 - i);
                byte* dstLine = dstPtr + dest_data.Stride * i;
                for (int j = 0; j < src_data.Width; j++)
                {
                    // The chained assignment writes srcLine[j] to bytes 0, 1 and 2 of pixel j.
                    dstLine[j * 4 + 0] = dstLine[j * 4 + 1] = dstLine[j * 4 + 2] = srcLine[j];
                }
            }
        }

        /// <summary>
        /// Widens by shifting left 8 bits, so 255 becomes 65280 and 1 becomes 256. Per pixel the
        /// source advances 1 byte and the destination 2 bytes. Rows keep their order.
        /// </summary>
        [ColorConvertFunction(ImageType.Y800, ImageType.Y16, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y800_to_Y16_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                byte* srcLine = srcPtr + src_data.Stride * i;
                ushort* dstLine = (ushort*)(dstPtr + dest_data.Stride * i);
                for (int j = 0; j < src_data.Width; j++)
                {
                    dstLine[j] = (ushort)(srcLine[j] << 8);
                }
            }
        }

        /// <summary>
        /// Keeps the high byte of each of the first three 16-bit channels, in the same channel
        /// order. For example, 0xABCD becomes 0xAB and 65535 becomes 255. The fourth destination
        /// byte is not written, and rows are not mirrored.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB64, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_RGB64_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                ushort* srcLine = (ushort*)(srcPtr + src_data.Stride * i);
                byte* dstLine = dstPtr + dest_data.Stride * i;
                for (int j = 0; j < src_data.Width; j++)
                {
                    ushort* src = srcLine + j * 4;
                    byte* dst = dstLine + j * 4;
                    dst[0] = (byte)(src[0] >> 8);
                    dst[1] = (byte)(src[1] >> 8);
                    dst[2] = (byte)(src[2] >> 8);
                }
            }
        }

        /// <summary>
        /// Maps the first three 16-bit channels to floats from 0.0 to 1.0 by dividing by 65535, so
        /// 32768 becomes about 0.50001. The fourth float is not written, and rows keep their order.
        /// Each destination pixel is 16 bytes, so Stride must be at least Width*16.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB64, ImageType.RGB128, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_RGB64_to_RGB128_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = src_data.BytePtr;
            byte* dstPtr = dest_data.BytePtr;
            for (int i = 0; i < src_data.Height; i++)
            {
                ushort* srcLine = (ushort*)(srcPtr + src_data.Stride * i);
                float* dstLine = (float*)(dstPtr + dest_data.Stride * i);
                for (int j = 0; j < src_data.Width; j++)
                {
                    ushort* src = srcLine + j * 4;
                    float* dst = dstLine + j * 4;
                    dst[0] = src[0] / (float)65535;
                    dst[1] = src[1] / (float)65535;
                    dst[2] = src[2] / (float)65535;
                }
            }
        }

        /// <summary>
        /// Puts the high byte of each 16-bit sample into R, G and B of a 4-byte pixel, leaving the
        /// fourth byte unwritten. Source rows are read mirrored.
        /// </summary>
        [ColorConvertFunction(ImageType.Y16, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y16_to_RGB32_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = (byte*)src_data.Ptr;
            byte* dstPtr = (byte*)dest_data.Ptr;
            for (int i = 0; i < src_data.Height; i++)
            {
                ushort* srcLine = (ushort*)(srcPtr + src_data.Stride * (src_data.Height - 1 - i));
                byte* dstLine = dstPtr + dest_data.Stride * i;
                for (int j = 0; j < src_data.Width; j++)
                {
                    // srcLine is post-incremented once per pixel, so it walks the row in step with
                    // j; >> 8 keeps the high byte, e.g. 0x8000 gives 128.
                    byte value = (byte)(*srcLine++ >> 8);
                    byte* dstPixel = dstLine + j * 4;
                    dstPixel[0] = dstPixel[1] = dstPixel[2] = value;
                }
            }
        }

        /// <summary>
        /// Scales each 16-bit sample by scaleToFloat into a float, so 0 becomes 0.0 and 65535
        /// becomes 1.0. Both row pointers are post-incremented once per pixel, and rows keep their
        /// order.
        /// </summary>
        [ColorConvertFunction(ImageType.Y16, ImageType.Y16F, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y16_to_Y16F_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = (byte*)src_data.Ptr;
            byte* dstPtr = (byte*)dest_data.Ptr;
            for (int i = 0; i < src_data.Height; i++)
            {
                ushort* srcLine = (ushort*)(srcPtr + src_data.Stride * i);
                float* dstLine = (float*)(dstPtr + dest_data.Stride * i);
                for (int j = 0; j < src_data.Width; j++)
                {
                    ushort pixelValue = *srcLine++;
                    *dstLine++ = pixelValue * scaleToFloat;
                }
            }
        }

        /// <summary>
        /// Multiplies by 65535 and the cast truncates toward zero: 1.0 gives 65535, 0.5 gives 32767
        /// (from 32767.5), and 0.25 gives 16383. Because of float rounding, a Y16→Y16F→Y16 round
        /// trip may come back one lower. Rows keep their order.
        /// </summary>
        [ColorConvertFunction(ImageType.Y16F, ImageType.Y16, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y16F_to_Y16_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = (byte*)src_data.Ptr;
            byte* dstPtr = (byte*)dest_data.Ptr;
            for (int i = 0; i < src_data.Height; i++)
            {
                float* srcLine = (float*)(srcPtr + src_data.Stride * i);
                ushort* dstLine = (ushort*)(dstPtr + dest_data.Stride * i);
                for (int j = 0; j < src_data.Width; j++)
                {
                    float pixelValue = *srcLine++;
                    *dstLine++ = (ushort)(pixelValue * 65535);
                }
            }
        }

        /// <summary>
        /// Shifting right 8 bits keeps the high byte: 65535 becomes 255, 256 becomes 1, and 255
        /// becomes 0. Rows keep their order.
        /// </summary>
        [ColorConvertFunction(ImageType.Y16, ImageType.Y800, Algorithm.OptimizationLevel.CSharp)]
        unsafe static void Convert_Y16_to_Y800_csharp(ImageData dest_data, ImageData src_data)
        {
            byte* srcPtr = (byte*)src_data.Ptr;
            byte* dstPtr = (byte*)dest_data.Ptr;
            for (int i = 0; i < src_data.Height; i++)
            {
                ushort* src = (ushort*)(srcPtr + src_data.Stride * i);
                byte* dest = dstPtr + dest_data.Stride * i;
                for (int j = 0; j < src_data.Width; j++)
                {
                    var pixelValue = *src++;
                    *dest++ = (byte)(pixelValue >> 8);
                }
            }
        }

        /// <summary>
        /// From here on each method delegates its pair to NativeFilterImpl.dll. Some pass an
        /// img_descriptor from GetImgDescriptor for each image; others pass raw pointers, strides,
        /// width and height. Either way, the destination comes before the source.
        /// </summary>
        [ColorConvertFunction(ImageType.Y800, ImageType.Y16, Algorithm.OptimizationLevel.SSE2)]
        unsafe static void Convert_Y800_to_Y16_sse2(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_Y800_to_Y16_sse2(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor());
        }

        [ColorConvertFunction(ImageType.RGB64, ImageType.RGB32, Algorithm.OptimizationLevel.SSE2)]
        unsafe static void Convert_RGB64_to_RGB32_sse2(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB64_to_RGB32_sse2(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor());
        }

        [ColorConvertFunction(ImageType.RGB32, ImageType.Y800, Algorithm.OptimizationLevel.C)]
        unsafe static void Convert_RGB32_to_Y800_c(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32to_y800_c(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor());
        }

        /// <summary>
        /// Raw-pointer form: destination pointer and stride, then source pointer and stride, then
        /// the source's width and height.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV32, ImageType.RGB32, Algorithm.OptimizationLevel.C)]
        unsafe static void Convert_YUV32_to_RGB32_c0(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV32_to_RGB32_c0(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Stride, src_data.Width, src_data.Height);
        }

        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV32, Algorithm.OptimizationLevel.C)]
        unsafe static void Convert_RGB32_to_YUV32_c0(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32_to_YUV32_c0(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Stride, src_data.Width, src_data.Height);
        }

        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV32, Algorithm.OptimizationLevel.SSE4_1)]
        unsafe static void Convert_RGB32_to_YUV_SSE4_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32_to_YUV32_sse4_1(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Stride, src_data.Width, src_data.Height);
        }

        [ColorConvertFunction(ImageType.YUV32, ImageType.RGB32, Algorithm.OptimizationLevel.SSE4_1)]
        internal unsafe static void Convert_YUV32_to_RGB32_SSE4_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV32_to_RGB32_sse4_1(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Stride, src_data.Width, src_data.Height);
        }

        /// <summary>
        /// Only the destination stride is passed. The planar source is described by its width and
        /// height alone, matching its packed plane rows.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV8planar, ImageType.RGB32, Algorithm.OptimizationLevel.SSE2)]
        internal unsafe static void Convert_YUV8planar_to_RGB32_sse2(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV8planar_to_RGB32_sse2(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Width, src_data.Height);
        }

        /// <summary>
        /// The destination stride is passed as the pitch, and no source stride is passed.
        /// </summary>
        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV8planar, Algorithm.OptimizationLevel.SSE4_1)]
        internal unsafe static void Convert_RGB32_to_YUV8planar_sse4(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32_to_YUV8planar_sse4(dest_data.Ptr, dest_data.Stride, src_data.Ptr, src_data.Width, src_data.Height);
        }

        [ColorConvertFunction(ImageType.RGB32, ImageType.YUV8planar, Algorithm.OptimizationLevel.C)]
        internal static void Convert_RGB32_to_YUV8planar_c(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_RGB32_to_YUV8planar_c(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor());
        }

        /// <summary>
        /// This method and the SSE4_1 one below call the same native function. They differ only in
        /// the cpu_features argument: 0 here and 0x3f there.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB32, Algorithm.OptimizationLevel.C)]
        internal static void Convert_YUV16planar_to_RGB32_c(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB32(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), 0);
        }

        /// <summary>
        /// Same native call as the C variant, with cpu_features 0x3f.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB32, Algorithm.OptimizationLevel.SSE4_1)]
        internal static void Convert_YUV16planar_to_RGB32_sse4_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB32(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), 0x3f);
        }

        /// <summary>
        /// Same pattern as the RGB32 pair: cpu_features 0 for the C level and 0x3f for the SSE4_1
        /// level.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB24, Algorithm.OptimizationLevel.C)]
        internal static void Convert_YUV16planar_to_RGB24_c(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB24(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), 0);
        }

        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB24, Algorithm.OptimizationLevel.SSE4_1)]
        internal static void Convert_YUV16planar_to_RGB24_sse4_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB24(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), 0x3f);
        }

        /// <summary>
        /// Same pattern again for RGB64 output: cpu_features 0 here and 0x3f in the SSE4_1 variant.
        /// </summary>
        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB64, Algorithm.OptimizationLevel.C)]
        internal static void Convert_YUV16planar_to_RGB64_c(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB64(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), 0);
        }

        [ColorConvertFunction(ImageType.YUV16planar, ImageType.RGB64, Algorithm.OptimizationLevel.SSE4_1)]
        internal static void Convert_YUV16planar_to_RGB64_sse4_1(ImageData dest_data, ImageData src_data)
        {
            NativeMethods.transform_YUV16planar_to_RGB64(dest_data.GetImgDescriptor(), src_data.GetImgDescriptor(), 0x3f);
        }


        /// <summary>
        /// P/Invoke declarations for NativeFilterImpl.dll, all using the cdecl calling convention.
        /// Pointer arguments are raw addresses into the image buffers, so those buffers must stay
        /// in place for the duration of each call.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_RGB64_to_RGB32_sse2(img_descriptor dst, img_descriptor src);

            /// <summary>
            /// Pitch parameters receive Stride, a byte distance between rows. pixel_per_line and
            /// lines receive the source Width and Height.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void transform_YUV32_to_RGB32_c0(void* dest_ptr, Int32 dest_pitch, void* src_ptr, Int32 src_pitch, Int32 pixel_per_line, Int32 lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void transform_RGB32_to_YUV32_c0(void* dest_ptr, Int32 dest_pitch, void* src_ptr, Int32 src_pitch, Int32 pixel_per_line, Int32 lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void transform_RGB32_to_YUV32_sse4_1(void* dest_ptr, Int32 dest_pitch, void* src_ptr, Int32 src_pitch, Int32 pixel_per_line, Int32 lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void transform_YUV32_to_RGB32_sse4_1(void* dest_ptr, Int32 dest_pitch, void* src_ptr, Int32 src_pitch, Int32 pixel_per_line, Int32 lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void transform_RGB32_to_YUV8planar_sse2(void* dest_ptr, void* src_ptr, Int32 src_pitch, Int32 pixel_per_line, Int32 lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void transform_YUV8planar_to_RGB32_sse2(void* dest_ptr, Int32 dest_pitch, void* src_ptr, Int32 pixel_per_line, Int32 lines);


            /// <summary>
            /// The managed wrappers pass 0 for cpu_features at the C level and 0x3f at the SSE4_1
            /// level.
            /// </summary>
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_YUV16planar_to_RGB24(img_descriptor dst, img_descriptor src, int cpu_features);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_YUV16planar_to_RGB32(img_descriptor dst, img_descriptor src, int cpu_features);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_YUV16planar_to_RGB64(img_descriptor dst, img_descriptor src, int cpu_features);


            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static unsafe extern void transform_RGB32_to_YUV8planar_sse4(void* dest_ptr, Int32 dest_pitch, void* src_ptr, Int32 pixel_per_line, Int32 lines);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_RGB32_to_YUV8planar_c(img_descriptor dst, img_descriptor src);

            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_RGB32to_y800_c(img_descriptor dst, img_descriptor src);


            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern void transform_Y800_to_Y16_sse2(img_descriptor dst, img_descriptor src);
        }


    }


}
