// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>One video format of a camera: pixel format, size and binning/skipping factors.</summary>
    internal sealed class FormatDescription
    {
        public PixelFormatInfo Pixel;
        public int Width;
        public int Height;
        public int BinningH = 1;
        public int BinningV = 1;
        public int SkippingH = 1;
        public int SkippingV = 1;

        /// <summary>"FOURCC (WxH)", e.g. "Y800 (640x480)".</summary>
        public string Name
        {
            get { return string.Format("{0} ({1}x{2})", Pixel.Name, Width, Height); }
        }
    }
}
