// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BRARERIX.Imaging
{
    /// <summary>A frame in unmanaged memory, with the driver's per-frame metadata.</summary>
    internal sealed class MemoryFrame : IFrame, IDisposable
    {
        IntPtr _data;

        public MemoryFrame(FrameType type)
        {
            FrameType = type;
            _data = Marshal.AllocHGlobal(Math.Max(1, type.BufferSize));
        }

        public FrameType FrameType { get; private set; }

        /// <summary>Metadata key to its bytes; empty when the driver attached none.</summary>
        public Dictionary<uint, byte[]> SampleInfo = new Dictionary<uint, byte[]>();

        public IntPtr GetIntPtr()
        {
            if (_data == IntPtr.Zero)
                throw new ObjectDisposedException("MemoryFrame");
            return _data;
        }

        public void Dispose()
        {
            if (_data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_data);
                _data = IntPtr.Zero;
            }
        }
    }
}
