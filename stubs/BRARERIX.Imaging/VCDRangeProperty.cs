// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>An integer value within a range. Written values are clamped to the range.</summary>
    public class VCDRangeProperty : VCDPropertyInterface
    {
        internal VCDRangeProperty(VCDPropertyElement parent, InterfaceDescription description)
            : base(parent, description)
        {
        }

        public int Value
        {
            get { lock (Camera.Sync) return State.RangeValue; }
            set
            {
                CheckWritable();
                lock (Camera.Sync) State.RangeValue = value;
            }
        }

        public int RangeMin
        {
            get { return (int)Description.Min; }
        }

        public int RangeMax
        {
            get { return (int)Description.Max; }
        }

        public int Default
        {
            get { return (int)Description.Default; }
        }
    }
}
