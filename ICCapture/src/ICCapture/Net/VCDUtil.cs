using ImageSource;

namespace ICCapture.Net
{
    /// <summary>
    /// States of device properties that decide how frames are processed.
    /// </summary>
    public static class VCDUtil
    {
        /// <summary>
        /// The Auto switch of the open device's multi-frame output; false without one.
        /// </summary>
        public static bool MfoAuto
        {
            get { return MultiFrameOutputSwitch(PropertyElementID.Auto); }
        }

        /// <summary>
        /// The Stacking switch of the open device's multi-frame output; false without one.
        /// </summary>
        public static bool MfoStacking
        {
            get { return MultiFrameOutputSwitch(PropertyElementID.Stacking); }
        }

        private static bool MultiFrameOutputSwitch(PropertyElementID element)
        {
            var model = MainViewModel.Instance;
            var device = model == null ? null : model.Device;
            var itf = device == null ? null : device.FindInterface<SwitchInterface>(PropertyID.MultiFrameOutputMode, element);
            return itf != null && itf.Switch;
        }
    }
}
