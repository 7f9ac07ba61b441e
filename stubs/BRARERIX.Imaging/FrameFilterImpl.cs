// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System.Collections;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// A user frame filter. At live start the sink asks each filter in turn which input types it
    /// takes (a FrameType() entry takes any), which output type it makes of the incoming type
    /// (the first entry is used; one without a size keeps the input's size), and then calls
    /// NotifyStart. Each frame then goes through Transform on the capture thread; when it returns
    /// false the frame goes no further. NotifyStop follows live stop.
    /// </summary>
    public abstract class FrameFilterImpl
    {
        public abstract void GetSupportedInputTypes(ArrayList frameTypes);

        public abstract bool GetTransformOutputTypes(FrameType inType, ArrayList outTypes);

        public virtual void NotifyStart(FrameType inType, FrameType outType)
        {
        }

        public virtual void NotifyStop()
        {
        }

        /// <summary>Makes dest (of the output type) from src; false drops the frame.</summary>
        public abstract bool Transform(IFrame src, IFrame dest);
    }
}
