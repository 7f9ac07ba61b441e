// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Runtime.InteropServices;
using System.Text;
using ImageSource.COM;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The simulated camera's driver object (what Device.GetInternalInterface returns). It
    /// answers the read-only driver-info property set (DriverInfo) from the camera description,
    /// and CameraInfo.CameraInformation.Get reads the sensor and device type from it.
    /// </summary>
    internal sealed class CameraDriver : IKSPropertySet
    {
        const int E_PROP_SET_UNSUPPORTED = unchecked((int)0x80070492);
        const int E_PROP_ID_UNSUPPORTED = unchecked((int)0x80070490);
        const int E_INSUFFICIENT_BUFFER = unchecked((int)0x8007007A);
        const uint KSPROPERTY_TYPE_GET = 1;

        public CameraDriver(DriverDescription description)
        {
            Description = description;
        }

        public DriverDescription Description { get; private set; }

        public void Set(ref Guid set, int id, object instanceData, int instanceLen, object propData, int propLen)
        {
            Payload(set, id);
            throw new COMException("The driver-info properties are read-only.", E_PROP_ID_UNSUPPORTED);
        }

        public void Get(ref Guid set, int id, object instanceData, int instanceLen, object propData, int propLen, out int returned)
        {
            byte[] payload = Payload(set, id);
            var answer = new byte[DriverInfo.HeaderSize + payload.Length];
            set.ToByteArray().CopyTo(answer, 0);
            BitConverter.GetBytes(id).CopyTo(answer, 16);
            BitConverter.GetBytes(KSPROPERTY_TYPE_GET).CopyTo(answer, 20);
            payload.CopyTo(answer, DriverInfo.HeaderSize);
            if (propData == null || propLen < answer.Length)
                throw new COMException("The property buffer needs " + answer.Length + " bytes.", E_INSUFFICIENT_BUFFER);
            returned = RawBuffer.Write(propData, answer);
        }

        public void QuerySupported(ref Guid set, int id, out uint support)
        {
            Payload(set, id);
            support = DriverInfo.SupportGet;
        }

        // The payload of a property, after the header; throws as the driver does for unknown ones.
        byte[] Payload(Guid set, int id)
        {
            if (set != DriverInfo.PropertySet)
                throw new COMException("Property set not supported.", E_PROP_SET_UNSUPPORTED);
            switch (id)
            {
                case DriverInfo.ModelName:
                    var chars = new char[DriverInfo.ModelNameLength];
                    string model = Description.Model;
                    model.CopyTo(0, chars, 0, Math.Min(model.Length, chars.Length - 1));
                    return Encoding.Unicode.GetBytes(chars);
                case DriverInfo.DeviceClass:
                    return BitConverter.GetBytes(Description.DeviceClass);
                case DriverInfo.DeviceSubClass:
                    return BitConverter.GetBytes(Description.DeviceSubClass);
                case DriverInfo.DriverVersion:
                    var v = Description.Version;
                    return Ints(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
                case DriverInfo.ColorEnhance:
                    // Value, Flags, Capabilities (1: readable), MinValue, MaxValue, Default.
                    int value = Description.ColorEnhance;
                    return Ints(value, 0, 1, -2, 3, value);
                default:
                    throw new COMException("Property id " + id + " not supported.", E_PROP_ID_UNSUPPORTED);
            }
        }

        static byte[] Ints(params int[] values)
        {
            var bytes = new byte[values.Length * 4];
            for (int i = 0; i < values.Length; i++)
                BitConverter.GetBytes(values[i]).CopyTo(bytes, i * 4);
            return bytes;
        }
    }
}
