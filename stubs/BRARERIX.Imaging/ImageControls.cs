// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>The camera settings that shape a frame, read once per frame.</summary>
    internal struct ImageControls
    {
        /// <summary>Exposure times gain, 1 at the defaults.</summary>
        public double Brightness;
        public double Red;
        public double Green;
        public double Blue;
        /// <summary>Noise amplitude in 16-bit units; it grows with the gain.</summary>
        public double Noise;
    }
}
