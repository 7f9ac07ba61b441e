namespace BRARERIX.Image
{
    /// <summary>
    /// Pixel formats of an image buffer. The row order in memory follows the converters in
    /// ColorConvertImpl: RGB32, RGB64 and RGB128 are stored bottom-up (the first row in memory is
    /// the bottom row of the picture, as in a DIB), every other type top-down.
    /// </summary>
    public enum ImageType
    {
        /// <summary>3 bytes per pixel, B, G, R; top-down.</summary>
        RGB24,
        /// <summary>4 bytes per pixel, B, G, R, A; bottom-up.</summary>
        RGB32,
        /// <summary>4 ushorts per pixel, B, G, R, A; bottom-up.</summary>
        RGB64,
        /// <summary>4 floats per pixel, B, G, R, A in 0..1; bottom-up.</summary>
        RGB128,
        /// <summary>8-bit grey, 1 byte per pixel; top-down.</summary>
        Y800,
        /// <summary>16-bit grey, 1 ushort per pixel; top-down.</summary>
        Y16,
        /// <summary>Float grey in 0..1, 1 float per pixel; top-down.</summary>
        Y16F,
        /// <summary>4 bytes per pixel, Y, U, V, 0 (U and V around 128); top-down.</summary>
        YUV32,
        /// <summary>Three planes of Width * Height bytes (Y, U, V) back to back; top-down.</summary>
        YUV8planar,
        /// <summary>Three planes of Width * Height ushorts (Y, U, V) back to back; top-down.</summary>
        YUV16planar
    }
}
