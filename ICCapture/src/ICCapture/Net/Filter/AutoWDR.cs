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
        /// Called for every property change. The WDR gains and AutoOnce that MainViewController
        /// leaves out of the dialog refresh are the camera's own; the cameras here have no such
        /// elements, so nothing is adjusted here.
        /// </summary>
        public static void Update(PropertyUpdateEventArgs e)
        {
        }
    }
}
