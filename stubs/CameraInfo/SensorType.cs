// Stand-in for the camera-info driver library (CameraInfo), not the maker's library: it answers
// from the simulated camera descriptions of the BRARERIX.Imaging stand-in (cameras.xml).
namespace CameraInfo
{
    /// <summary>The camera's image sensor. 0 is left unnamed: unknown.</summary>
    public enum SensorType
    {
        SENSOR_TYPE_MT9J003_MONO = 1,
        SENSOR_TYPE_MT9J003_REV_2,
        SENSOR_TYPE_AR0132AT,
        SENSOR_TYPE_MT9J003,
        SENSOR_TYPE_MT9J003_COLOUR,
        SENSOR_TYPE_MT9P031_COL_1V2,
        SENSOR_TYPE_MT9P031_COL_1V3,
        SENSOR_TYPE_MT9P031_COL_1V4,
        SENSOR_TYPE_MT9M024_GGBR,
        SENSOR_TYPE_MT9M024,
        SENSOR_TYPE_PYTHON_GGBR,
        SENSOR_TYPE_PYTHON_BGGR,
        SENSOR_TYPE_PYTHON_REV_1,
        SENSOR_TYPE_PYTHON_REV_2,
        SENSOR_TYPE_SLIM_2410_COLOUR,
        SENSOR_TYPE_PYTHON_RGGB,
        SENSOR_TYPE_MT9M024_R2_GGBR,
        SENSOR_TYPE_MT9J003_MONO_2,
        SENSOR_TYPE_MT9J003_MONO_2_2,
        SENSOR_TYPE_MT9M034,
        SENSOR_TYPE_MT9M034_2,
        SENSOR_TYPE_MT9M133_MONO,
    }
}
