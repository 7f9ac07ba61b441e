using System;
using System.Runtime.InteropServices;

namespace BRARERIX.Image
{
    /// <summary>
    /// An image buffer as the native library (NativeFilterImpl) receives it, by value. The layout
    /// must stay identical to the C struct img_descriptor in native/NativeFilterImpl.c.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct img_descriptor
    {
        /// <summary>First byte of row 0.</summary>
        public IntPtr data;
        /// <summary>Pixels per row.</summary>
        public int width;
        /// <summary>Number of rows.</summary>
        public int height;
        /// <summary>Bytes from one row to the next.</summary>
        public int pitch;
        /// <summary>The ImageType value.</summary>
        public int type;
        /// <summary>Bytes of the whole buffer.</summary>
        public int size;
    }
}
