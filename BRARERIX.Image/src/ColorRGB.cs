namespace BRARERIX.Image
{
    /// <summary>
    /// One RGB colour, 8-bit (0..255) or 16-bit (0..65535) components depending on where it was
    /// read from.
    /// </summary>
    public struct ColorRGB
    {
        public ColorRGB(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }

        /// <summary>
        /// Reads B, G, R from p[0..2]. Only three bytes are read, so it serves RGB24 pixels as well.
        /// </summary>
        public static unsafe ColorRGB FromRGB32(byte* p)
        {
            return new ColorRGB(p[2], p[1], p[0]);
        }

        /// <summary>
        /// Reads the 16-bit B, G, R from p[0..2] of an RGB64 pixel.
        /// </summary>
        public static unsafe ColorRGB FromRGB64(ushort* p)
        {
            return new ColorRGB(p[2], p[1], p[0]);
        }

        /// <summary>
        /// Writes an RGB32 pixel: B, G, R and an opaque 255 in p[3].
        /// </summary>
        public unsafe void Store(byte* p)
        {
            p[0] = (byte)B;
            p[1] = (byte)G;
            p[2] = (byte)R;
            p[3] = 255;
        }

        /// <summary>
        /// Writes an RGB64 pixel: B, G, R and an opaque 65535 in p[3].
        /// </summary>
        public unsafe void Store(ushort* p)
        {
            p[0] = (ushort)B;
            p[1] = (ushort)G;
            p[2] = (ushort)R;
            p[3] = 65535;
        }
    }
}
