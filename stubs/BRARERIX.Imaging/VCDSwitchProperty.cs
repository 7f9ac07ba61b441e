// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>An on/off value, e.g. an automatic.</summary>
    public class VCDSwitchProperty : VCDPropertyInterface
    {
        internal VCDSwitchProperty(VCDPropertyElement parent, InterfaceDescription description)
            : base(parent, description)
        {
        }

        public bool Switch
        {
            get { lock (Camera.Sync) return State.Switch; }
            set
            {
                CheckWritable();
                lock (Camera.Sync) State.Switch = value;
            }
        }
    }
}
