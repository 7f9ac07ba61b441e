// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>An action, e.g. one push or software trigger.</summary>
    public class VCDButtonProperty : VCDPropertyInterface
    {
        internal VCDButtonProperty(VCDPropertyElement parent, InterfaceDescription description)
            : base(parent, description)
        {
        }

        /// <summary>Runs the action (see the camera's Push).</summary>
        public void Push()
        {
            CheckWritable();
            Camera.Push(Parent.Parent.Description, Parent.Description);
        }
    }
}
