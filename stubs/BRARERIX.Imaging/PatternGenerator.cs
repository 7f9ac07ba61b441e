// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Draws the simulated scene into frames of one video format. The scene lies on the sensor:
    /// eight colour bars (grey steps on a mono camera) that darken from top to bottom, a
    /// checkered square that moves from frame to frame, and a marker in the top-left corner. A
    /// smaller format shows the middle of the sensor, a binned or skipped one the same scene at a
    /// lower resolution. Exposure and gain scale the brightness, the white balance the colours,
    /// and the gain the noise.
    /// </summary>
    internal sealed unsafe class PatternGenerator
    {
        static readonly double[][] Bars =
        {
            new double[] { 1, 1, 1 }, new double[] { 1, 1, 0 }, new double[] { 0, 1, 1 }, new double[] { 0, 1, 0 },
            new double[] { 1, 0, 1 }, new double[] { 1, 0, 0 }, new double[] { 0, 0, 1 }, new double[] { 0.1, 0.1, 0.1 },
        };

        readonly CameraDescription _camera;
        readonly FormatDescription _format;
        readonly int _sensorWidth;
        readonly int _sensorHeight;
        readonly int[] _sensorX;
        readonly int[] _bar;
        readonly ushort[] _rgb;
        uint _noise = 12345;

        public PatternGenerator(CameraDescription camera, FormatDescription format)
        {
            _camera = camera;
            _format = format;
            _sensorWidth = camera.SensorWidth;
            _sensorHeight = camera.SensorHeight;
            int fx = format.BinningH * format.SkippingH;
            int offsetX = (_sensorWidth - format.Width * fx) / 2;
            _sensorX = new int[format.Width];
            _bar = new int[format.Width];
            for (int x = 0; x < format.Width; x++)
            {
                _sensorX[x] = offsetX + x * fx + fx / 2;
                _bar[x] = Math.Min(7, _sensorX[x] * 8 / _sensorWidth);
            }
            _rgb = new ushort[format.Width * 3];
        }

        public void Render(IFrame frame, long frameNumber, ImageControls c)
        {
            int width = _format.Width;
            int height = _format.Height;
            int fy = _format.BinningV * _format.SkippingV;
            int offsetY = (_sensorHeight - height * fy) / 2;
            int bytesPerPixel = _format.Pixel.BytesPerPixel;
            string mosaic = _format.Pixel.IsGrey && _camera.IsColor ? _camera.Mosaic : null;

            // The moving square: across the sensor in 4 s at 30 frames/s, bobbing up and down.
            int side = Math.Max(8, _sensorHeight / 5);
            int squareX = (int)(frameNumber * _sensorWidth / 120 % (_sensorWidth + side)) - side;
            int squareY = (_sensorHeight - side) / 2 + (int)(_sensorHeight / 4 * Math.Sin(frameNumber * 2 * Math.PI / 90));
            int cell = Math.Max(1, side / 8);
            int marker = Math.Max(4, _sensorHeight / 8);

            // Full scale of each channel, after exposure, gain and white balance.
            double red = 65535 * c.Brightness * c.Red;
            double green = 65535 * c.Brightness * c.Green;
            double blue = 65535 * c.Brightness * c.Blue;
            int noise = (int)Math.Min(32767, c.Noise);
            uint noiseSpan = (uint)(2 * noise + 1);
            // The square's light and dark cells, and the marker (red on a colour camera), per channel.
            int[] light = { Scale(0.95, red), Scale(0.95, green), Scale(0.95, blue) };
            int[] dark = { Scale(0.05, red), Scale(0.05, green), Scale(0.05, blue) };
            int[] mark = { Scale(1, red), Scale(_camera.IsColor ? 0 : 1, green), Scale(_camera.IsColor ? 0 : 1, blue) };
            var rowColors = new int[Bars.Length * 3];
            byte* data = (byte*)frame.GetIntPtr();

            for (int y = 0; y < height; y++)
            {
                int sy = offsetY + y * fy + fy / 2;
                double level = 0.75 * (1 - 0.75 * sy / _sensorHeight);
                for (int i = 0; i < Bars.Length; i++)
                {
                    var bar = Bars[i];
                    double grey = 0.299 * bar[0] + 0.587 * bar[1] + 0.114 * bar[2];
                    rowColors[i * 3] = Scale((_camera.IsColor ? bar[0] : grey) * level, red);
                    rowColors[i * 3 + 1] = Scale((_camera.IsColor ? bar[1] : grey) * level, green);
                    rowColors[i * 3 + 2] = Scale((_camera.IsColor ? bar[2] : grey) * level, blue);
                }
                bool squareRow = sy >= squareY && sy < squareY + side;
                int checkerRow = (sy - squareY) / cell;
                fixed (int* sensorX = _sensorX, bars = _bar)
                fixed (ushort* rgb = _rgb)
                {
                    ushort* o = rgb;
                    for (int x = 0; x < width; x++, o += 3)
                    {
                        int sx = sensorX[x];
                        int[] k;
                        int at;
                        if (sx + sy < marker)
                        {
                            k = mark;
                            at = 0;
                        }
                        else if (squareRow && sx >= squareX && sx < squareX + side)
                        {
                            k = (((sx - squareX) / cell + checkerRow) & 1) == 0 ? light : dark;
                            at = 0;
                        }
                        else
                        {
                            k = rowColors;
                            at = bars[x] * 3;
                        }
                        int r = k[at], g = k[at + 1], b = k[at + 2];
                        _noise = _noise * 1664525 + 1013904223;
                        int n = (int)(((_noise >> 20) * noiseSpan) >> 12) - noise;
                        r += n;
                        g += n;
                        b += n;
                        o[0] = r <= 0 ? (ushort)0 : r >= 65535 ? (ushort)65535 : (ushort)r;
                        o[1] = g <= 0 ? (ushort)0 : g >= 65535 ? (ushort)65535 : (ushort)g;
                        o[2] = b <= 0 ? (ushort)0 : b >= 65535 ? (ushort)65535 : (ushort)b;
                    }
                }
                // In a bottom-up format the picture's top row is the last row in memory.
                int memoryRow = _format.Pixel.BottomUp ? height - 1 - y : y;
                PixelCodec.Encode(_rgb, width, _format.Pixel, data + (long)memoryRow * width * bytesPerPixel, mosaic, memoryRow);
            }
        }

        // A fraction of a channel's full scale, as a sample value (not yet clamped).
        static int Scale(double fraction, double fullScale)
        {
            return (int)Math.Min(int.MaxValue / 2, fraction * fullScale);
        }
    }
}
