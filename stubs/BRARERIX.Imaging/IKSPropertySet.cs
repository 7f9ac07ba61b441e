// Stand-in for the camera driver's DirectShow IKsPropertySet interface (declared here because the
// stubs project plays the driver; no COM is involved). The simulated camera's driver object
// implements it and answers the driver-info property set (see DriverInfo).
using System;
using System.Runtime.InteropServices;

namespace ImageSource.COM
{
    /// <summary>
    /// Access to the camera driver's KS property sets. The buffers arrive as objects (a boxed
    /// struct or an array such as char[]); the driver writes its answer into their memory.
    /// </summary>
    [Guid("31EFAC30-515C-11d0-A9AA-00AA0061BE93")]
    public interface IKSPropertySet
    {
        /// <summary>Writes a property. Throws COMException when the set or id is not supported.</summary>
        void Set(ref Guid set, int id, object instanceData, int instanceLen, object propData, int propLen);

        /// <summary>
        /// Reads a property into propData (at most propLen bytes); returned is the number of bytes
        /// written. Throws COMException when the set or id is not supported or the buffer is too small.
        /// </summary>
        void Get(ref Guid set, int id, object instanceData, int instanceLen, object propData, int propLen, out int returned);

        /// <summary>Tells which operations a property supports (1 = get, 2 = set). Throws COMException when unsupported.</summary>
        void QuerySupported(ref Guid set, int id, out uint support);
    }
}
