using System;

namespace ImageSource
{
    /// <summary>
    /// Tells which source and device were lost.
    /// </summary>
    public class DeviceLostEventArgs : EventArgs
    {
        public DeviceLostEventArgs(ImageSource source)
        {
            Source = source;
        }

        public ImageSource Source { get; private set; }
        public string DeviceName { get; set; }
    }
}
