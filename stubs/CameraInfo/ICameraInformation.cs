// Stand-in for the camera-info driver library (CameraInfo), not the maker's library: it answers
// from the simulated camera descriptions of the BRARERIX.Imaging stand-in (cameras.xml).
namespace CameraInfo
{
    /// <summary>What the driver tells about the camera's sensor.</summary>
    public interface ICameraInformation
    {
        DeviceType DeviceType { get; }

        SensorType SensorType { get; }
    }
}
