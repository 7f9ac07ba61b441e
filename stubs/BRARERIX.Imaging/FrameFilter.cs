// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>A frame filter made by ICImagingControl.FrameFilterCreate, ready for a sink.</summary>
    public class FrameFilter
    {
        internal FrameFilter(FrameFilterImpl impl)
        {
            Impl = impl;
        }

        internal FrameFilterImpl Impl { get; private set; }
    }
}
