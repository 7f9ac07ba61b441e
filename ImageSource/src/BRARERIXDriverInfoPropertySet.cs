using System;
using BRARERIX.Imaging;
using ImageSource.COM;

namespace ImageSource
{
    /// <summary>
    /// Reads the camera driver's driver-info property set (BRARERIX.Imaging.DriverInfo) through
    /// its IKsPropertySet. Each answer starts with the 24-byte KSPROPERTY header, followed by the
    /// value. Every read may throw when the driver lacks the property.
    /// </summary>
    internal class BRARERIXDriverInfoPropertySet
    {
        private unsafe struct MODEL_NAME_PROP_S
        {
            public fixed byte Property[24];
            public fixed char Name[64];
        }

        private unsafe struct UINT_PROP_S
        {
            public fixed byte Property[24];
            public uint Value;
        }

        private unsafe struct VERSION_PROP_S
        {
            public fixed byte Property[24];
            public int Major;
            public int Minor;
            public int Build;
            public int Revision;
        }

        private IKSPropertySet _ps;

        public BRARERIXDriverInfoPropertySet(IKSPropertySet ps)
        {
            _ps = ps;
        }

        public unsafe string ModelName
        {
            get
            {
                var prop = KsPropertySet.Get<MODEL_NAME_PROP_S>(_ps, DriverInfo.PropertySet, DriverInfo.ModelName);
                return new string(prop.Name);
            }
        }

        public DeviceClass DeviceClass
        {
            get { return (DeviceClass)KsPropertySet.Get<UINT_PROP_S>(_ps, DriverInfo.PropertySet, DriverInfo.DeviceClass).Value; }
        }

        public uint DeviceSubClass
        {
            get { return KsPropertySet.Get<UINT_PROP_S>(_ps, DriverInfo.PropertySet, DriverInfo.DeviceSubClass).Value; }
        }

        public Version DriverVersion
        {
            get
            {
                var prop = KsPropertySet.Get<VERSION_PROP_S>(_ps, DriverInfo.PropertySet, DriverInfo.DriverVersion);
                return new Version(prop.Major, prop.Minor, prop.Build, prop.Revision);
            }
        }

        /// <summary>
        /// The hardware Bayer pattern: -2 = the application decides, -1 = mono,
        /// 0..3 = BGGR/GBRG/GRBG/RGGB.
        /// </summary>
        public int ColorEnhancePropValue
        {
            get { return KsPropertySet.Get<COLOR_ENHANCE_PROP_S>(_ps, DriverInfo.PropertySet, (int)COLOR_ENHANCE_PROP.COLOR_ENHANCE_PROP_HARDWARE_BY8PATTERN).Value; }
        }
    }
}
