// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>A frame buffer and its type.</summary>
    public interface IFrame
    {
        /// <summary>
        /// The first byte of the frame: packed rows (stride = width times bytes per pixel), RGB32
        /// and RGB64 bottom-up, Y800, Y16 and RGB24 top-down; RGB samples in B, G, R(, A) order.
        /// </summary>
        IntPtr GetIntPtr();

        FrameType FrameType { get; }
    }
}
