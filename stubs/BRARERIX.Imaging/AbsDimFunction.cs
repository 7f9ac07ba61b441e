// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>
    /// How an absolute value is best shown on a slider.
    /// </summary>
    public enum AbsDimFunction
    {
        DIMF_LINEAR,
        DIMF_LOG,
    }
}
