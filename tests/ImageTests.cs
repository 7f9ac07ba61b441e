/*
 * Checks the image library's colour converters and ImageDescriptor copies. Reflection finds the
 * methods of BRARERIX.Image.ColorConvertImpl that carry ColorConvertFunctionAttribute. For each
 * source and destination pair, a seeded random source image is converted at each optimisation
 * level and by the ColorConversion.Convert selector, and each result must equal the CSharp level's
 * bytes. Smaller tests pin exact pixel values for row order, BT.601 grey, bitmap round trips and
 * Y16 to RGB32 copies. One test compares the native GetCPUFeatures bitmask with the flags listed
 * in /proc/cpuinfo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using Xunit;

namespace Tests
{
    public class ImageTests
    {
        // 19 pixels per row: whole SIMD blocks (4, 8 and 16 pixels) and a plain tail.
        const int W = 19, H = 5;

        /// <summary>
        /// Collects the static methods of the internal ColorConvertImpl type, public or not, that
        /// carry ColorConvertFunctionAttribute; each attribute names a source, a destination and an
        /// optimisation level.
        /// </summary>
        static readonly MethodInfo[] Converters = typeof(ImageType).Assembly.GetType("BRARERIX.Image.ColorConvertImpl")
            .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.GetCustomAttribute<ColorConvertFunctionAttribute>() != null).ToArray();

        /// <summary>
        /// One theory case per distinct source and destination pair, however many levels implement
        /// it.
        /// </summary>
        public static IEnumerable<object[]> Pairs => Converters.Select(m => m.GetCustomAttribute<ColorConvertFunctionAttribute>())
            .Select(a => (a.Source, a.Destination)).Distinct().Select(p => new object[] { p.Source, p.Destination });

        [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint GetCPUFeatures();

        /// <summary>
        /// Returns the one converter for a pair and level, or null if there is none.
        /// SingleOrDefault throws if two methods claim the same triple.
        /// </summary>
        static MethodInfo Find(ImageType src, ImageType dst, Algorithm.OptimizationLevel level) =>
            Converters.SingleOrDefault(m => m.GetCustomAttribute<ColorConvertFunctionAttribute>() is var a
                && a.Source == src && a.Destination == dst && a.Level == level);

        /// <summary>
        /// Builds a W×H image of the given type filled with random data.
        /// </summary>
        static ImageDescriptor RandomImage(ImageType type)
        {
            var image = new ImageDescriptor(type, W, H);
            // Seed 7 makes each run fill the image with the same bytes.
            var random = new Random(7);
            using (var data = image.GetImageData(ImageLockMode.WriteOnly, false))
            {
                // Planar YUV types hold three planes of Stride×H bytes each, so three times as
                // many bytes are written.
                int bytes = data.Stride * H * (type == ImageType.YUV8planar || type == ImageType.YUV16planar ? 3 : 1);
                var buffer = new byte[bytes];
                // Y16F gets floats in [0, 1) rather than random bit patterns, so its converters
                // see ordinary float samples.
                if (type == ImageType.Y16F)
                    Buffer.BlockCopy(Enumerable.Range(0, W * H).Select(i => (float)random.NextDouble()).ToArray(), 0, buffer, 0, bytes);
                else
                    random.NextBytes(buffer);
                Marshal.Copy(buffer, 0, data.Scan0, bytes);
            }
            return image;
        }

        /// <summary>
        /// Converts src into a new W×H image of dstType and returns its raw bytes, row padding
        /// included, tripled for planar YUV as in RandomImage. Converters take the destination
        /// first, then the source.
        /// </summary>
        static byte[] Run(Action<ImageData, ImageData> convert, ImageType dstType, ImageDescriptor src)
        {
            using (var dest = new ImageDescriptor(dstType, W, H))
            using (var d = dest.GetImageData(ImageLockMode.WriteOnly, false))
            using (var s = src.GetImageData(ImageLockMode.ReadOnly, false))
            {
                convert(d, s);
                var bytes = new byte[d.Stride * H * (dstType == ImageType.YUV8planar || dstType == ImageType.YUV16planar ? 3 : 1)];
                Marshal.Copy(d.Scan0, bytes, 0, bytes.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Adapts a reflected converter to the (destination, source) delegate that Run expects.
        /// </summary>
        static Action<ImageData, ImageData> Call(MethodInfo m) => (d, s) => m.Invoke(null, new object[] { d, s });

        [Theory]
        [MemberData(nameof(Pairs))]
        public void EveryLevelAndTheSelectorGiveTheManagedResult(ImageType src, ImageType dst)
        {
            var source = RandomImage(src);
            // The CSharp-level method, where one exists, gives the reference bytes that each other
            // level must match.
            var twin = Find(src, dst, Algorithm.OptimizationLevel.CSharp);
            byte[] expected;
            if (twin != null)
            {
                expected = Run(Call(twin), dst, source);
            }
            else
            {
                // YUV16planar to RGB24 has no managed twin: the managed way through RGB32 (two
                // flips, so the top-down rows stay in order) must give the same pixels.
                var rgb32 = new ImageDescriptor(ImageType.RGB32, W, H);
                using (var d = rgb32.GetImageData(ImageLockMode.WriteOnly, false))
                using (var s = source.GetImageData(ImageLockMode.ReadOnly, false))
                    Call(Find(src, ImageType.RGB32, Algorithm.OptimizationLevel.CSharp))(d, s);
                expected = Run(Call(Find(ImageType.RGB32, dst, Algorithm.OptimizationLevel.CSharp)), dst, rgb32);
            }

            // Each optimisation level that the pair implements must give exactly the expected
            // bytes; the method's name is the failure message.
            foreach (var level in (Algorithm.OptimizationLevel[])Enum.GetValues(typeof(Algorithm.OptimizationLevel)))
            {
                var method = Find(src, dst, level);
                if (method != null)
                    Assert.True(expected.SequenceEqual(Run(Call(method), dst, source)), method.Name);
            }
            // ColorConversion.Convert, which picks a converter itself, must give the same bytes.
            Assert.Equal(expected, Run(ColorConversion.Convert, dst, source));
        }

        [Fact]
        public unsafe void Rgb32ToY800AndThroughYuv32UseBt601AndRowOrder()
        {
            // Bottom-up RGB32: the first row in memory is the bottom row (red, green), then the top
            // row (blue, white). Y800 is top-down.
            byte[] rgb = { 0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 255, 255, 255, 255 };
            fixed (byte* p = rgb)
            {
                // The 16 bytes, four per pixel, are adapted as a 2x2 image; the fixed block keeps
                // the array in place while it is used.
                var image = ImageDescriptor.Adapt((IntPtr)p, 2, 2, "RGB4");
                ImageDescriptor grey = null, yuv = null, back = null;
                ImageDescriptor.CreateCopy(ImageType.Y800, image, ref grey, true);
                using (var g = grey.GetImageData(ImageLockMode.ReadOnly, false))
                    Assert.Equal(new byte[] { 29, 255, 77, 149 }, new[] { g.BytePtr[0], g.BytePtr[1], g.BytePtr[2], g.BytePtr[3] });

                // RGB32 to YUV32 and back again must return each byte within 2 of the original.
                ImageDescriptor.CreateCopy(ImageType.YUV32, image, ref yuv, true);
                ImageDescriptor.CreateCopy(ImageType.RGB32, yuv, ref back, true);
                using (var b = back.GetImageData(ImageLockMode.ReadOnly, false))
                    for (int i = 0; i < rgb.Length; i++)
                        Assert.InRange(b.BytePtr[i], rgb[i] - 2, rgb[i] + 2);
            }
        }

        [Theory]
        [InlineData(PixelFormat.Format24bppRgb, ImageType.RGB24)]
        [InlineData(PixelFormat.Format32bppArgb, ImageType.RGB32)]
        public void BitmapComesBackWithTheSamePixels(PixelFormat format, ImageType type)
        {
            var colors = new[] { Color.Red, Color.Lime, Color.Blue, Color.White, Color.FromArgb(10, 20, 30), Color.Black };
            var bitmap = new Bitmap(3, 2, format);
            // Pixels are set in row-major order: i % 3 is the column and i / 3 the row, so the top
            // row is red, lime and blue.
            for (int i = 0; i < 6; i++)
                bitmap.SetPixel(i % 3, i / 3, colors[i]);

            var image = new ImageDescriptor(bitmap);
            var target = new Bitmap(3, 2, PixelFormat.Format32bppArgb);
            // Given a 3x2 32bpp target of the right size, CreateRGB32Bitmap writes into it and
            // returns that same bitmap.
            var result = image.CreateRGB32Bitmap(ref target, false);

            Assert.Equal(type, image.Type);
            Assert.Same(target, result);
            for (int i = 0; i < 6; i++)
                Assert.Equal(colors[i].ToArgb(), result.GetPixel(i % 3, i / 3).ToArgb());

            // The rows are stored in the type's order, so the top-down Y800 starts with the
            // top-left pixel (red).
            ImageDescriptor rgb32 = null, grey = null;
            // An RGB24 image is first copied to RGB32, so the Y800 copy starts from RGB32 in both
            // cases. Its first byte must be the grey of red, 77, as in the RGB32 test above.
            var source = type == ImageType.RGB32 ? image : ImageDescriptor.CreateCopy(ImageType.RGB32, image, ref rgb32, true);
            using (var g = ImageDescriptor.CreateCopy(ImageType.Y800, source, ref grey, true).GetImageData(ImageLockMode.ReadOnly, false))
                Assert.Equal(77, Marshal.ReadByte(g.Scan0));
        }

        [Fact]
        public unsafe void CreateCopyTurnsY16IntoRgb32AndReusesTheCache()
        {
            ushort[] y16 = { 0x1234, 0xFF00, 0x0000, 0x80FF };
            fixed (ushort* p = y16)
            {
                var image = ImageDescriptor.Adapt((IntPtr)p, 2, 2, "Y16 ");
                // The ID set here must carry over to the copy.
                image.ID = 2;
                ImageDescriptor cache = null;
                // The first call fills cache with the new copy; the second call, with the same
                // type and size, hands back the same cached object.
                var copy = ImageDescriptor.CreateCopy(ImageType.RGB32, image, ref cache, true);
                Assert.Same(copy, cache);
                Assert.Same(copy, ImageDescriptor.CreateCopy(ImageType.RGB32, image, ref cache, true));
                Assert.Equal(ImageType.RGB32, copy.Type);
                Assert.Equal(2u, copy.ID);

                var bitmap = copy.CreateRGB32Bitmap();
                // Each grey level is the high byte of the 16-bit sample: 0x1234 gives 0x12 and
                // 0x80FF gives 0x80, so the low byte does not round it up.
                var expected = new[] { 0x12, 0xFF, 0x00, 0x80 };
                for (int i = 0; i < 4; i++)
                    Assert.Equal(Color.FromArgb(expected[i], expected[i], expected[i]).ToArgb(), bitmap.GetPixel(i % 2, i / 2).ToArgb());
            }
        }

        [Fact]
        public void GetCPUFeaturesReportsTheCpuFlags()
        {
            // Reads the first "flags" line of /proc/cpuinfo and splits it into names; with no such
            // line, the expected mask stays 0.
            var flags = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("flags"))?.Split(' ') ?? new string[0];
            var names = new[] { "sse", "sse2", "pni", "ssse3", "sse4_1", "sse4_2" };
            uint expected = 0;
            // Bit n is set when names[n] is listed, from sse at bit 0 to sse4_2 at bit 5, so a CPU
            // listing all six gives 0x3F.
            for (int bit = 0; bit < names.Length; bit++)
                if (flags.Contains(names[bit]))
                    expected |= 1u << bit;
            Assert.Equal(expected, GetCPUFeatures());
        }
    }
}
