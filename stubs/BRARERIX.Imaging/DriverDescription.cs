// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>What the camera's driver reports about itself (cameras.xml &lt;driver&gt;).</summary>
    internal sealed class DriverDescription
    {
        public string Model = string.Empty;
        public uint DeviceClass;
        public uint DeviceSubClass;
        public int ColorEnhance = -2;
        public CameraInfo.SensorType SensorType;
        public CameraInfo.DeviceType DeviceType = CameraInfo.DeviceType.Color;
        public Version Version = new Version(1, 0, 0, 0);
    }
}
