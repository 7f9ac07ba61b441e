// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The media type of a frame: its subtype (pixel format) and, for real frames, its size.
    /// A frame type made with the parameterless constructor stands for "any type".
    /// </summary>
    public class FrameType
    {
        /// <summary>Any type: matches every subtype and size.</summary>
        public FrameType()
        {
            FourCC = string.Empty;
        }

        /// <summary>The type of the given subtype, with no size yet.</summary>
        public FrameType(Guid subtype)
            : this(subtype, 0, 0)
        {
        }

        /// <summary>The type of the given FourCC or format name ("Y800", "Y16", "RGB24", "RGB32", "RGB64" or "RGB6"), with no size yet.</summary>
        public FrameType(string fourCC)
        {
            var info = PixelFormatInfo.FromText(fourCC);
            if (info == null)
                throw new ArgumentException("Unknown frame type: " + fourCC);
            Subtype = info.Subtype;
            FourCC = info.FourCC;
        }

        internal FrameType(Guid subtype, int width, int height)
        {
            var info = PixelFormatInfo.FromSubtype(subtype);
            if (info == null)
                throw new ArgumentException("Unknown media subtype: " + subtype);
            Subtype = subtype;
            FourCC = info.FourCC;
            Width = width;
            Height = height;
        }

        public Guid Subtype { get; private set; }

        /// <summary>"Y800", "Y16", "RGB24", "RGB32" or "RGB6" (RGB64); empty for "any type".</summary>
        public string FourCC { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Bytes of one frame of this type (packed rows).</summary>
        internal int BufferSize
        {
            get
            {
                var info = PixelFormatInfo.FromSubtype(Subtype);
                return info == null ? 0 : Width * Height * info.BytesPerPixel;
            }
        }

        internal bool IsAny
        {
            get { return Subtype == Guid.Empty; }
        }

        internal PixelFormatInfo Info
        {
            get { return PixelFormatInfo.FromSubtype(Subtype); }
        }

        public override string ToString()
        {
            if (IsAny)
                return "(any)";
            return string.Format("{0} ({1}x{2})", FourCC, Width, Height);
        }
    }
}
