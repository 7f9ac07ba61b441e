using System;

namespace BRARERIX.Image
{
    /// <summary>
    /// A view onto an image buffer: its address, geometry and pixel type (see ImageType for the
    /// row order of each type). ImageDescriptor.GetImageData hands it out. The buffer stays owned
    /// by the descriptor; the view keeps the descriptor from being finalized (which would free the
    /// buffer) until the view is disposed.
    /// </summary>
    public unsafe class ImageData : IDisposable
    {
        private readonly object _owner;
        private readonly int _size;

        internal ImageData(object owner, IntPtr scan0, int width, int height, int stride, ImageType type, int size)
        {
            _owner = owner;
            Scan0 = scan0;
            Width = width;
            Height = height;
            Stride = stride;
            Type = type;
            _size = size;
        }

        /// <summary>Address of the first byte of row 0 (the same as Ptr).</summary>
        public IntPtr Scan0 { get; }

        public void* Ptr
        {
            get { return (void*)Scan0; }
        }

        public byte* BytePtr
        {
            get { return (byte*)Scan0; }
        }

        /// <summary>Bytes from one row to the next (for planar types, one row of a plane).</summary>
        public int Stride { get; }

        public int Width { get; }

        public int Height { get; }

        public ImageType Type { get; }

        /// <summary>
        /// The buffer as the native library takes it.
        /// </summary>
        public img_descriptor GetImgDescriptor()
        {
            return new img_descriptor
            {
                data = Scan0,
                width = Width,
                height = Height,
                pitch = Stride,
                type = (int)Type,
                size = _size
            };
        }

        public void Dispose()
        {
            GC.KeepAlive(_owner);
        }
    }
}
