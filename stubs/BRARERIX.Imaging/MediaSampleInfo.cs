// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>Per-frame metadata from the driver.</summary>
    public static class MediaSampleInfo
    {
        /// <summary>
        /// The bytes the driver attached to the frame under key; false (and null) when there are
        /// none. A simulated camera attaches the cameras.xml &lt;sampleinfo&gt; values, one per
        /// frame in turn, as 4 little-endian bytes.
        /// </summary>
        public static bool TryQueryRaw(IFrame frame, uint key, out byte[] data)
        {
            var memory = frame as MemoryFrame;
            byte[] found;
            if (memory != null && memory.SampleInfo.TryGetValue(key, out found))
            {
                data = (byte[])found.Clone();
                return true;
            }
            data = null;
            return false;
        }
    }
}
