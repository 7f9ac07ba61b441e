using System;
using System.Collections.Generic;

namespace ImageSource
{
    /// <summary>
    /// The device names of a factory after its device list changed.
    /// </summary>
    public class DeviceListChangedEventArgs : EventArgs
    {
        public List<string> DeviceList { get; set; }
    }
}
