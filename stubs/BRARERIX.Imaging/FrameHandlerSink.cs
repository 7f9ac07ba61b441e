// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System.Collections.Generic;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// A sink that converts each frame to its frame type (one without a subtype keeps the
    /// camera's) and passes it through its frame filters, in order.
    /// </summary>
    public class FrameHandlerSink : BaseSink
    {
        /// <param name="snapMode">Stored only: the stand-in has no snap call, so the sink always grabs.</param>
        /// <param name="bufferCount">How many frame buffers the sink cycles through; 0 or less: 4.</param>
        /// <param name="frameType">The type the frames are converted to.</param>
        public FrameHandlerSink(bool snapMode, int bufferCount, FrameType frameType)
        {
            SnapMode = snapMode;
            BufferCount = bufferCount > 0 ? bufferCount : 4;
            FrameType = frameType ?? new FrameType();
            FrameFilters = new List<FrameFilter>();
        }

        internal bool SnapMode { get; private set; }

        internal int BufferCount { get; private set; }

        public FrameType FrameType { get; private set; }

        /// <summary>The filters each frame passes through; changes take effect at the next live start.</summary>
        public List<FrameFilter> FrameFilters { get; private set; }
    }
}
