// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>One video format of the open camera.</summary>
    public class VideoFormat
    {
        internal VideoFormat(FormatDescription description)
        {
            Description = description;
            FrameType = new FrameType(description.Pixel.Subtype, description.Width, description.Height);
        }

        internal FormatDescription Description { get; private set; }

        /// <summary>"FOURCC (WxH)", e.g. "RGB32 (640x480)" or "Y16 (1024x768)".</summary>
        public string Name
        {
            get { return Description.Name; }
        }

        /// <summary>The frames' type, with the size.</summary>
        public FrameType FrameType { get; private set; }

        public int Width
        {
            get { return Description.Width; }
        }

        public int Height
        {
            get { return Description.Height; }
        }

        public int BitsPerPixel
        {
            get { return Description.Pixel.BytesPerPixel * 8; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
