// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>The five kinds of VCD interface; cameras.xml names them by these names.</summary>
    internal enum InterfaceKind
    {
        Range,
        AbsoluteValue,
        Switch,
        Button,
        MapStrings,
    }
}
