namespace BRARERIX.Image
{
    /// <summary>
    /// One YUV colour. U and V are offset so that the middle of the range (128, or 32768 for
    /// 16-bit values) is no colour.
    /// </summary>
    public struct ColorYUV
    {
        public ColorYUV(int y, int u, int v)
        {
            Y = y;
            U = u;
            V = v;
        }

        public int Y { get; set; }
        public int U { get; set; }
        public int V { get; set; }

        /// <summary>
        /// Reads a YUV32 pixel: Y, U, V in p[0..2]; p[3] is unused.
        /// </summary>
        public static unsafe ColorYUV FromYUV(byte* p)
        {
            return new ColorYUV(p[0], p[1], p[2]);
        }

        /// <summary>
        /// Writes a YUV32 pixel: Y, U, V and 0 in p[3].
        /// </summary>
        public unsafe void Store(byte* p)
        {
            p[0] = (byte)Y;
            p[1] = (byte)U;
            p[2] = (byte)V;
            p[3] = 0;
        }
    }
}
