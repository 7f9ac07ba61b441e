// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>One attached (simulated) camera.</summary>
    public class Device
    {
        internal Device(SimulatedCamera camera)
        {
            Camera = camera;
        }

        internal SimulatedCamera Camera { get; private set; }

        public string Name
        {
            get { return Camera.Description.Name; }
        }

        /// <summary>The camera's serial number; false (and an empty string) when it has none.</summary>
        public bool GetSerialNumber(out string serial)
        {
            serial = Camera.Description.Serial;
            return serial.Length > 0;
        }

        /// <summary>
        /// The camera's driver object as T: it implements ImageSource.COM.IKSPropertySet, and
        /// CameraInfo.CameraInformation.Get reads it. Throws InvalidCastException for other T.
        /// </summary>
        public T GetInternalInterface<T>()
        {
            object driver = Camera.Driver;
            if (!(driver is T))
                throw new InvalidCastException("The driver does not implement " + typeof(T).FullName + ".");
            return (T)driver;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
