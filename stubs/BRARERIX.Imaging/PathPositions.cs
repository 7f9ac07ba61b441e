// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>
    /// Where the overlay bitmap is drawn. The simulated camera draws no overlay.
    /// </summary>
    public enum PathPositions
    {
        None,
        Display,
    }
}
