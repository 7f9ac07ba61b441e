using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BRARERIX.Image
{
    /// <summary>
    /// An image: a pixel buffer with its size, ImageType and sensor ID. The buffer is either owned
    /// (allocated here, freed by Dispose or the finalizer) or wrapped without copying (Adapt).
    /// Rows are packed (Stride = Width * bytes per pixel, planar types: three packed planes) and
    /// kept in the row order of the type, as the converters in ColorConvertImpl expect: RGB32,
    /// RGB64 and RGB128 bottom-up (the first row in memory is the bottom row of the picture), all
    /// other types top-down. The Bitmap constructor and CreateRGB32Bitmap turn the top-down rows of
    /// a Bitmap into that order and back, so a Bitmap passed in comes out of CreateRGB32Bitmap
    /// with the same pixels, whatever the type in between.
    /// </summary>
    public class ImageDescriptor : IDisposable
    {
        private IntPtr _data;
        private readonly bool _owned;
        private readonly int _stride;
        private readonly int _size;

        /// <summary>
        /// A new owned image of the given type and size. RGB32 and RGB64 buffers start opaque white
        /// (all bytes 255), because several converters into them leave the fourth component as it
        /// is; the other types start at 0.
        /// </summary>
        public ImageDescriptor(ImageType type, int width, int height)
            : this(IntPtr.Zero, type, width, height, true)
        {
            _data = Marshal.AllocHGlobal(_size);
            GC.AddMemoryPressure(_size);
            Fill(type == ImageType.RGB32 || type == ImageType.RGB64 ? (byte)255 : (byte)0);
        }

        /// <summary>
        /// Copies the pixels of a Bitmap: a 24 bpp Bitmap becomes RGB24, any other RGB32 (other
        /// formats are converted to 32 bpp ARGB by LockBits).
        /// </summary>
        public ImageDescriptor(Bitmap bitmap)
            : this(bitmap.PixelFormat == PixelFormat.Format24bppRgb ? ImageType.RGB24 : ImageType.RGB32, bitmap.Width, bitmap.Height)
        {
            var format = Type == ImageType.RGB24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
            var locked = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, format);
            try
            {
                CopyBitmapRows(locked, false);
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
        }

        private ImageDescriptor(IntPtr data, ImageType type, int width, int height, bool owned)
        {
            _data = data;
            _owned = owned;
            Type = type;
            Width = width;
            Height = height;
            _stride = width * BytesPerSample(type);
            bool planar = type == ImageType.YUV8planar || type == ImageType.YUV16planar;
            _size = _stride * height * (planar ? 3 : 1);
        }

        ~ImageDescriptor()
        {
            Free();
        }

        public ImageType Type { get; }

        /// <summary>
        /// Which sensor the frame came from (0-3); copied by CreateCopy.
        /// </summary>
        public uint ID { get; set; }

        public int Width { get; }

        public int Height { get; }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        /// <summary>
        /// Wraps a frame buffer of the camera without copying; the caller keeps it alive while the
        /// descriptor is used. Known FourCCs: Y800 (also Y8, GREY and the raw Bayer BY8, shown as
        /// grey), Y16, RGB24 (RGB3), RGB32 (RGB4), RGB64 (RGB6); trailing blanks and case do not
        /// matter.
        /// </summary>
        public static ImageDescriptor Adapt(IntPtr data, int width, int height, string fourCC)
        {
            ImageType type;
            switch ((fourCC ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "Y800":
                case "Y8":
                case "GREY":
                case "BY8":
                    type = ImageType.Y800;
                    break;
                case "Y16":
                    type = ImageType.Y16;
                    break;
                case "RGB24":
                case "RGB3":
                    type = ImageType.RGB24;
                    break;
                case "RGB32":
                case "RGB4":
                    type = ImageType.RGB32;
                    break;
                case "RGB64":
                case "RGB6":
                    type = ImageType.RGB64;
                    break;
                default:
                    throw new NotSupportedException("Unknown FourCC '" + fourCC + "'.");
            }

            return new ImageDescriptor(data, type, width, height, false);
        }

        /// <summary>
        /// src converted to type (copied when it already is) through the converter selector. With
        /// reuseCache, cache is written into when it has that type and size; otherwise a new image
        /// is made and stored in cache. A replaced cache is not disposed, because the frames it
        /// held may still be in use; its finalizer frees it.
        /// </summary>
        public static unsafe ImageDescriptor CreateCopy(ImageType type, ImageDescriptor src, ref ImageDescriptor cache, bool reuseCache)
        {
            var dest = cache;
            if (!reuseCache || dest == null || dest._data == IntPtr.Zero || dest.Type != type || dest.Size != src.Size)
            {
                dest = new ImageDescriptor(type, src.Width, src.Height);
                cache = dest;
            }

            dest.ID = src.ID;
            using (var destData = dest.GetImageData(ImageLockMode.WriteOnly, false))
            using (var srcData = src.GetImageData(ImageLockMode.ReadOnly, false))
            {
                if (type == src.Type)
                {
                    Buffer.MemoryCopy(srcData.Ptr, destData.Ptr, dest._size, src._size);
                }
                else
                {
                    ColorConversion.Convert(destData, srcData);
                }
            }

            return dest;
        }

        /// <summary>
        /// A view onto the buffer. The buffer is plain unmanaged memory that needs no locking, so
        /// neither the mode nor the flag changes anything: every view reads and writes it directly.
        /// </summary>
        public ImageData GetImageData(ImageLockMode mode, bool reserved)
        {
            return new ImageData(this, _data, Width, Height, _stride, Type, _size);
        }

        /// <summary>
        /// A new 32 bpp ARGB Bitmap of the pixels.
        /// </summary>
        public Bitmap CreateRGB32Bitmap()
        {
            Bitmap bitmap = null;
            return CreateRGB32Bitmap(ref bitmap, true);
        }

        /// <summary>
        /// The pixels as a 32 bpp ARGB Bitmap, written into target when it has that format and size
        /// and forceNew is false, otherwise into a new Bitmap that replaces target (the old one is
        /// left to the caller). Types other than RGB32 are converted through the selector first.
        /// </summary>
        public Bitmap CreateRGB32Bitmap(ref Bitmap target, bool forceNew)
        {
            if (forceNew || target == null || target.Size != Size || target.PixelFormat != PixelFormat.Format32bppArgb)
            {
                target = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            }

            ImageDescriptor rgb32 = null;
            var source = Type == ImageType.RGB32 ? this : CreateCopy(ImageType.RGB32, this, ref rgb32, false);
            try
            {
                var locked = target.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    source.CopyBitmapRows(locked, true);
                }
                finally
                {
                    target.UnlockBits(locked);
                }
            }
            finally
            {
                if (rgb32 != null) rgb32.Dispose();
            }

            return target;
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        private void Free()
        {
            if (_owned && _data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_data);
                GC.RemoveMemoryPressure(_size);
            }

            _data = IntPtr.Zero;
        }

        /// <summary>
        /// Copies between the top-down rows of a locked Bitmap of the same pixel size and this
        /// buffer, reversing the rows of the bottom-up types.
        /// </summary>
        private unsafe void CopyBitmapRows(BitmapData bitmap, bool toBitmap)
        {
            bool bottomUp = Type == ImageType.RGB32 || Type == ImageType.RGB64 || Type == ImageType.RGB128;
            using (var data = GetImageData(ImageLockMode.ReadWrite, false))
            {
                byte* rows = data.BytePtr + (bottomUp ? (long)_stride * (Height - 1) : 0);
                int pitch = bottomUp ? -_stride : _stride;
                if (toBitmap)
                {
                    ColorConversion.CopyByLines((void*)bitmap.Scan0, bitmap.Stride, rows, pitch, Height, _stride);
                }
                else
                {
                    ColorConversion.CopyByLines(rows, pitch, (void*)bitmap.Scan0, bitmap.Stride, Height, _stride);
                }
            }
        }

        private unsafe void Fill(byte value)
        {
            ulong pattern = value * 0x0101010101010101UL;
            ulong* words = (ulong*)_data;
            byte* p = (byte*)_data;
            for (int i = 0; i < _size / 8; i++)
            {
                words[i] = pattern;
            }

            for (int i = _size / 8 * 8; i < _size; i++)
            {
                p[i] = value;
            }
        }

        private static int BytesPerSample(ImageType type)
        {
            switch (type)
            {
                case ImageType.RGB24: return 3;
                case ImageType.RGB32: return 4;
                case ImageType.RGB64: return 8;
                case ImageType.RGB128: return 16;
                case ImageType.Y800: return 1;
                case ImageType.Y16: return 2;
                case ImageType.Y16F: return 4;
                case ImageType.YUV32: return 4;
                case ImageType.YUV8planar: return 1;
                case ImageType.YUV16planar: return 2;
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
