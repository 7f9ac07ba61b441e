using ImageSource;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// The WDR mode of the live view (ribbon WDR button) and its automatic gain adjustment.
    /// </summary>
    public static class AutoWDR
    {
        /// <summary>
        /// While set, every frame runs through the CPU filters.
        /// </summary>
        public static bool WDREnabled { get; set; }

        /// <summary>
        /// Called for every property change. The automatic adjustment of the WDR gains comes
        /// with WdrFilter's image work; until then nothing reacts here.
        /// </summary>
        public static void Update(PropertyUpdateEventArgs e)
        {
        }
    }
}
