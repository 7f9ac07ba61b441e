// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Media subtypes of the frame formats the simulated cameras deliver.
    /// </summary>
    public static class MediaSubtypes
    {
        public static readonly Guid Y800 = FromFourCC("Y800");
        public static readonly Guid Y16 = FromFourCC("Y16 ");
        public static readonly Guid RGB24 = FromFourCC("RGB3");
        public static readonly Guid RGB32 = FromFourCC("RGB4");
        public static readonly Guid RGB64 = FromFourCC("RGB6");

        // The usual FourCC subtype: the four characters, little-endian, in the first field.
        static Guid FromFourCC(string code)
        {
            int data1 = code[0] | (code[1] << 8) | (code[2] << 16) | (code[3] << 24);
            return new Guid(data1, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
        }
    }
}
