// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The pixel layouts the simulation knows. Every buffer is packed (stride = width times bytes
    /// per pixel). RGB32 and RGB64 are stored bottom-up (the first row in memory is the bottom row
    /// of the picture), Y800, Y16 and RGB24 top-down. RGB formats hold B, G, R (and a fourth,
    /// opaque, sample) per pixel; Y16 and RGB64 samples are 16-bit little-endian.
    /// </summary>
    internal sealed class PixelFormatInfo
    {
        /// <summary>The format name used in video format names, e.g. "RGB32".</summary>
        public string Name { get; private set; }
        /// <summary>The FrameType.FourCC text.</summary>
        public string FourCC { get; private set; }
        public Guid Subtype { get; private set; }
        public int BytesPerPixel { get; private set; }
        public bool IsGrey { get; private set; }
        /// <summary>The first row in memory is the bottom row of the picture.</summary>
        public bool BottomUp { get; private set; }

        public static readonly PixelFormatInfo[] All =
        {
            new PixelFormatInfo { Name = "Y800", FourCC = "Y800", Subtype = MediaSubtypes.Y800, BytesPerPixel = 1, IsGrey = true },
            new PixelFormatInfo { Name = "Y16", FourCC = "Y16", Subtype = MediaSubtypes.Y16, BytesPerPixel = 2, IsGrey = true },
            new PixelFormatInfo { Name = "RGB24", FourCC = "RGB24", Subtype = MediaSubtypes.RGB24, BytesPerPixel = 3 },
            new PixelFormatInfo { Name = "RGB32", FourCC = "RGB32", Subtype = MediaSubtypes.RGB32, BytesPerPixel = 4, BottomUp = true },
            new PixelFormatInfo { Name = "RGB64", FourCC = "RGB6", Subtype = MediaSubtypes.RGB64, BytesPerPixel = 8, BottomUp = true },
        };

        /// <summary>Finds a format by name or FourCC (case and surrounding blanks ignored); null if unknown.</summary>
        public static PixelFormatInfo FromText(string text)
        {
            if (text == null)
                return null;
            string t = text.Trim();
            return All.FirstOrDefault(f => string.Equals(f.Name, t, StringComparison.OrdinalIgnoreCase)
                || string.Equals(f.FourCC, t, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Finds a format by subtype; null if unknown.</summary>
        public static PixelFormatInfo FromSubtype(Guid subtype)
        {
            return All.FirstOrDefault(f => f.Subtype == subtype);
        }
    }
}
