// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The driver-info KS property set that the simulated camera's driver object answers through
    /// ImageSource.COM.IKSPropertySet (Device.GetInternalInterface&lt;IKSPropertySet&gt;()).
    /// Every property is read-only. Its buffer starts with a KSPROPERTY header of HeaderSize (24)
    /// bytes (set GUID, int id, uint flags), which the driver fills in too, followed by the payload:
    /// <list type="bullet">
    /// <item>ModelName: ModelNameLength (64) UTF-16 characters, zero padded (128 bytes; 152 in all).</item>
    /// <item>DeviceClass: uint, the value of ImageSource.DeviceClass (28 bytes in all).</item>
    /// <item>DeviceSubClass: uint (28 bytes in all).</item>
    /// <item>DriverVersion: four ints, major, minor, build, revision (40 bytes in all).</item>
    /// <item>ColorEnhance (12): the layout of ImageSource.COLOR_ENHANCE_PROP_S: int Value (-2 = the
    /// application decides, -1 = mono, 0..3 = BGGR/GBRG/GRBG/RGGB), uint Flags, uint Capabilities,
    /// int MinValue, int MaxValue, int Default (48 bytes in all).</item>
    /// </list>
    /// The buffer may be a boxed struct (filled in place, through its memory when it has only
    /// value-type fields, else through Marshal.PtrToStructure) or a primitive array such as char[].
    /// </summary>
    public static class DriverInfo
    {
        public static readonly Guid PropertySet = new Guid("90AF353A-8EEC-4390-BB87-23798F1096B5");

        public const int ModelName = 1;
        public const int DeviceClass = 2;
        public const int DeviceSubClass = 3;
        public const int DriverVersion = 4;
        /// <summary>Same as ImageSource.COLOR_ENHANCE_PROP.COLOR_ENHANCE_PROP_HARDWARE_BY8PATTERN.</summary>
        public const int ColorEnhance = 12;

        /// <summary>Bytes of the KSPROPERTY header before each payload.</summary>
        public const int HeaderSize = 24;
        /// <summary>Characters of the ModelName payload.</summary>
        public const int ModelNameLength = 64;

        /// <summary>QuerySupported's answer: the property can be read (and not written).</summary>
        public const uint SupportGet = 1;
    }
}
