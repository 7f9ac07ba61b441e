// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>
    /// How the control raises DeviceLost and DeviceListChanged.
    /// </summary>
    public enum EventExecutionMode
    {
        /// <summary>Raised directly on the thread that noticed the change.</summary>
        MultiThreaded,
        /// <summary>
        /// Raised on the thread of the SynchronizationContext that was current when the control
        /// was created; directly when there was none.
        /// </summary>
        Invoke,
    }
}
