// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>A value in physical units (DimType). Written values are clamped to the range.</summary>
    public class VCDAbsoluteValueProperty : VCDPropertyInterface
    {
        internal VCDAbsoluteValueProperty(VCDPropertyElement parent, InterfaceDescription description)
            : base(parent, description)
        {
        }

        public double Value
        {
            get { lock (Camera.Sync) return State.AbsoluteValue; }
            set
            {
                CheckWritable();
                lock (Camera.Sync) State.AbsoluteValue = value;
            }
        }

        public double RangeMin
        {
            get { return Description.Min; }
        }

        public double RangeMax
        {
            get { return Description.Max; }
        }

        public double Default
        {
            get { return Description.Default; }
        }

        /// <summary>The unit, e.g. "s" or "dB".</summary>
        public string DimType
        {
            get { return Description.Unit; }
        }

        public AbsDimFunction DimFunction
        {
            get { return Description.Log ? AbsDimFunction.DIMF_LOG : AbsDimFunction.DIMF_LINEAR; }
        }
    }
}
