namespace BRARERIX.Image
{
    /// <summary>
    /// Colour arithmetic shared by the converters: full-range BT.601 in 8.8 fixed point, with
    /// arithmetic right shifts and the result clipped to the component range. The native library
    /// (native/NativeFilterImpl.c) uses the same sums, so both give the same bytes.
    /// </summary>
    public static class Algorithm
    {
        /// <summary>
        /// How a converter is implemented, in order of preference: the selector takes the highest
        /// level that the CPU and the native library allow.
        /// </summary>
        public enum OptimizationLevel
        {
            CSharp,
            C,
            SSE2,
            SSE4_1
        }

        /// <summary>
        /// value limited to min..max.
        /// </summary>
        public static int Clip(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// 8-bit RGB to Y 0..255 and U, V around 128.
        /// </summary>
        public static ColorYUV conv_to_yuv(ColorRGB rgb)
        {
            return ToYuv(rgb, 128, 255);
        }

        /// <summary>
        /// 16-bit RGB to Y 0..65535 and U, V around 32768.
        /// </summary>
        public static ColorYUV conv_rgb64_to_yuv64(ColorRGB rgb)
        {
            return ToYuv(rgb, 32768, 65535);
        }

        /// <summary>
        /// The inverse of conv_to_yuv, components 0..255.
        /// </summary>
        public static ColorRGB conv_to_rgb(ColorYUV yuv)
        {
            return ToRgb(yuv, 128, 255);
        }

        /// <summary>
        /// The inverse of conv_rgb64_to_yuv64, components 0..65535.
        /// </summary>
        public static ColorRGB conv_to_rgb64(ColorYUV yuv)
        {
            return ToRgb(yuv, 32768, 65535);
        }

        private static ColorYUV ToYuv(ColorRGB c, int offset, int max)
        {
            return new ColorYUV(
                Clip((77 * c.R + 150 * c.G + 29 * c.B + 128) >> 8, 0, max),
                Clip(((-43 * c.R - 85 * c.G + 128 * c.B + 128) >> 8) + offset, 0, max),
                Clip(((128 * c.R - 107 * c.G - 21 * c.B + 128) >> 8) + offset, 0, max));
        }

        private static ColorRGB ToRgb(ColorYUV c, int offset, int max)
        {
            int d = c.U - offset;
            int e = c.V - offset;
            return new ColorRGB(
                Clip(c.Y + ((359 * e + 128) >> 8), 0, max),
                Clip(c.Y + ((-88 * d - 183 * e + 128) >> 8), 0, max),
                Clip(c.Y + ((454 * d + 128) >> 8), 0, max));
        }
    }
}
