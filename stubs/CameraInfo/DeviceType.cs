// Stand-in for the camera-info driver library (CameraInfo), not the maker's library: it answers
// from the simulated camera descriptions of the BRARERIX.Imaging stand-in (cameras.xml).
namespace CameraInfo
{
    /// <summary>The camera's colour class.</summary>
    public enum DeviceType
    {
        Unknown = 0,
        Monochrome = 1,
        Color = 2,
    }
}
