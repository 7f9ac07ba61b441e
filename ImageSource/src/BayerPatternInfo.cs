/*
 * Picks the Bayer color-filter layout for a camera by checking three static lookup tables in a
 * fixed order: sensor type first, then the exact device name, then the numeric ID. The first table
 * that holds the key decides, so a sensor-type hit wins even when the name or ID would give a
 * different answer. When no table matches, RGGB is returned. The tables are filled once in their
 * static initializers and are only read here.
 */
using CameraInfo;
using System.Collections.Generic;

namespace ImageSource
{
    internal static class BayerPatternInfo
    {
        /// <summary>
        /// Sensor-type table, consulted first. No entry here maps to MONO, so the monochrome sensor
        /// types listed here still yield a color layout.
        /// </summary>
        private static Dictionary<SensorType, BayerFormat> _bayerformatBySensorType = new Dictionary<SensorType, BayerFormat>()
        {
            { SensorType.SENSOR_TYPE_MT9J003_MONO, BayerFormat.GRBG },
            { SensorType.SENSOR_TYPE_MT9J003_REV_2, BayerFormat.GRBG },
            { SensorType.SENSOR_TYPE_AR0132AT, BayerFormat.GRBG },
            { SensorType.SENSOR_TYPE_MT9J003, BayerFormat.GBRG },
            { SensorType.SENSOR_TYPE_MT9J003_COLOUR, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_MT9P031_COL_1V2, BayerFormat.BGGR },
            { SensorType.SENSOR_TYPE_MT9P031_COL_1V3, BayerFormat.BGGR },
            { SensorType.SENSOR_TYPE_MT9P031_COL_1V4, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_MT9M024_GGBR, BayerFormat.GBRG },
            { SensorType.SENSOR_TYPE_MT9M024, BayerFormat.GBRG },
            { SensorType.SENSOR_TYPE_PYTHON_GGBR, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_PYTHON_BGGR, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_PYTHON_REV_1, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_PYTHON_REV_2, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_SLIM_2410_COLOUR, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_PYTHON_RGGB, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_MT9M024_R2_GGBR, BayerFormat.GBRG },
            { SensorType.SENSOR_TYPE_MT9J003_MONO_2, BayerFormat.GRBG },
            { SensorType.SENSOR_TYPE_MT9J003_MONO_2_2, BayerFormat.GRBG },
            { SensorType.SENSOR_TYPE_MT9M034, BayerFormat.RGGB },
            { SensorType.SENSOR_TYPE_MT9M034_2, BayerFormat.GRBG },
            { SensorType.SENSOR_TYPE_MT9M133_MONO, BayerFormat.BGGR }
        };

        /// <summary>
        /// Device-name table, used only when the sensor type is not in the first table. Keys use
        /// the default string comparer, which is exact and case-sensitive, so each plain name and
        /// its ".H" form need separate entries. A name with different case or extra spaces falls
        /// through to the ID table.
        /// </summary>
        private static Dictionary<string, BayerFormat> _bayerformatByDeviceName = new Dictionary<string, BayerFormat>()
        {
            { "DFx 21AU04", BayerFormat.GBRG },           //DFK 21AU04
            { "DFx 21AU04.H", BayerFormat.GBRG },
            { "DFx 21BU04", BayerFormat.GBRG },           //DFK 21BU04
            { "DFx 21BU04.H", BayerFormat.GBRG },
            { "DFx 21AG04", BayerFormat.GBRG },           //DFK 21AU04
            { "DFx 21AG04.H", BayerFormat.GBRG },
            { "DFx 21BG04", BayerFormat.GBRG },           //DFK 21BU04
            { "DFx 21BG04.H", BayerFormat.GBRG },
            { "DBx 21AU04", BayerFormat.GBRG },
            { "DBx 21AU04.H", BayerFormat.GBRG },           //DFK 21AU04
            { "DBx 21BU04", BayerFormat.GBRG },
            { "DBx 21BU04.H", BayerFormat.GBRG },           //DFK 21BU04
            { "DBx 21AG04", BayerFormat.GBRG },
            { "DBx 21AG04.H", BayerFormat.GBRG },           //DFK 21AU04
            { "DBx 21BG04", BayerFormat.GBRG },
            { "DBx 21BG04.H", BayerFormat.GBRG },           //DFK 21BU04
            { "DFx 31AU03", BayerFormat.GBRG },           //DFK 31AU03
            { "DFx 31AU03.H", BayerFormat.GBRG },
            { "DFx 31BU03", BayerFormat.GBRG },           //DFK 31BU03
            { "DFx 31BU03.H", BayerFormat.GBRG },
            { "DFx 31AG03", BayerFormat.GBRG },           //DFK 31AU03
            { "DFx 31AG03.H", BayerFormat.GBRG },
            { "DFx 31BG03", BayerFormat.GBRG },           //DFK 31BU03
            { "DFx 31BG03.H", BayerFormat.GBRG },
            { "DBx 31AU03", BayerFormat.GBRG },           //DFK 31AU03
            { "DBx 31AU03.H", BayerFormat.GBRG },
            { "DBx 31BU03", BayerFormat.GBRG },           //DFK 31BU03
            { "DBx 31BU03.H", BayerFormat.GBRG },
            { "DBx 31AG03", BayerFormat.GBRG },           //DFK 31AU03
            { "DBx 31AG03.H", BayerFormat.GBRG },
            { "DBx 31BG03", BayerFormat.GBRG },           //DFK 31BU03
            { "DBx 31BG03.H", BayerFormat.GBRG },
            { "DFx 41AU02", BayerFormat.GBRG },           //DFK 41AU02
            { "DFx 41AU02.H", BayerFormat.GBRG },
            { "DFx 41BU02", BayerFormat.GBRG },           //DFK 41BU02
            { "DFx 41BU02.H", BayerFormat.GBRG },
            { "DFx 41AG02", BayerFormat.GBRG },           //DFK 41AU02
            { "DFx 41AG02.H", BayerFormat.GBRG },
            { "DFx 41BG02", BayerFormat.GBRG },           //DFK 41BU02
            { "DFx 41BG02.H", BayerFormat.GBRG },
            { "DBx 41AU02", BayerFormat.GBRG },           //DFK 41AU02
            { "DBx 41AU02.H", BayerFormat.GBRG },
            { "DBx 41BU02", BayerFormat.GBRG },           //DFK 41BU02
            { "DBx 41BU02.H", BayerFormat.GBRG },
            { "DBx 41AG02", BayerFormat.GBRG },           //DFK 41AU02
            { "DBx 41AG02.H", BayerFormat.GBRG },
            { "DBx 41BG02", BayerFormat.GBRG },           //DFK 41BU02
            { "DBx 41BG02.H", BayerFormat.GBRG },
            { "C42", BayerFormat.GBRG },
            { "DFK AFU420-L62", BayerFormat.GBRG },
            { "DFK AFU420-CCS", BayerFormat.GBRG }
        };

        /// <summary>
        /// Numeric-ID table, consulted last; it is the only place in this class that yields MONO.
        /// </summary>
        private static Dictionary<uint, BayerFormat> _bayerformatByID = new Dictionary<uint, BayerFormat>()
        {
            { 33879, BayerFormat.GBRG },
            { 34313, BayerFormat.MONO }
        };

        /// <summary>
        /// Example: a sensor type absent from the first table, name "C42" and ID 34313 return GBRG
        /// from the name table, and the ID table is never reached. A null name makes ContainsKey
        /// throw ArgumentNullException, but only when the sensor type was not found first.
        /// </summary>
        public static BayerFormat GetBayerFormat(string name, SensorType sensortype, uint id)
        {
            if (_bayerformatBySensorType.ContainsKey(sensortype))
            {
                return _bayerformatBySensorType[sensortype];
            }
            else if (_bayerformatByDeviceName.ContainsKey(name))
            {
                // Reached only after the sensor-type lookup missed, so a listed name takes effect
                // only for sensor types outside the first table.
                return _bayerformatByDeviceName[name];
            }
            else if (_bayerformatByID.ContainsKey(id))
            {
                return _bayerformatByID[id];
            }
            else
            {
                // Fallback when all three lookups miss; for example an unlisted sensor type, an
                // unknown name and ID 0 give RGGB.
                return BayerFormat.RGGB;
            }
        }
    }
}
