// Stand-in for the camera-info driver library (CameraInfo), not the maker's library: it answers
// from the simulated camera descriptions of the BRARERIX.Imaging stand-in (cameras.xml).
using System;
using BRARERIX.Imaging;

namespace CameraInfo
{
    /// <summary>Reads camera information from a camera's driver object.</summary>
    public static class CameraInformation
    {
        /// <summary>
        /// The sensor and device type of the camera whose driver object is given (what
        /// Device.GetInternalInterface&lt;object&gt;() returns). Throws ArgumentException for
        /// anything else.
        /// </summary>
        public static ICameraInformation Get(object deviceInterface)
        {
            var driver = deviceInterface as CameraDriver;
            if (driver == null)
                throw new ArgumentException("Not a camera driver object.", "deviceInterface");
            return new Information(driver.Description.DeviceType, driver.Description.SensorType);
        }

        sealed class Information : ICameraInformation
        {
            public Information(DeviceType deviceType, SensorType sensorType)
            {
                DeviceType = deviceType;
                SensorType = sensorType;
            }

            public DeviceType DeviceType { get; private set; }

            public SensorType SensorType { get; private set; }
        }
    }
}
