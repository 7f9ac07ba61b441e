/*
 * Tests the software filters in two ways. Some tests open the simulated camera in a MainViewModel
 * and pass its property changes to FilterPipelineManager.UpdateParams. They then feed frames built
 * by Frame or Picture through UpdateView and read the result back with SnapImageAsync. Other tests
 * switch FilterList filters on through static flags or Enabled and call NotifyNewImage directly.
 * That state is shared across tests, so each test sets it back in a finally block, and Dispose
 * releases the device, the FilterList image source and the window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using ICCapture.Net;
using ICCapture.Net.Filter;
using ImageSource;
using Xunit;

#pragma warning disable xUnit1031 // Tests with a window block on tasks (see ICCaptureTests.ShowFrame).

namespace Tests
{
    /// <summary>
    /// The software filters: the filter properties as FilterPipelineManager applies them before
    /// display and snap, and the image work of the FilterList filters.
    /// </summary>
    [Collection("ICCapture")]
    public class FilterTests : IDisposable
    {
        /// <summary>
        /// The simulated camera, which needs no hardware.
        /// </summary>
        const string Camera = "DFK Simulated Color (41000101)";

        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own window. ShowFrame in
        /// ICCaptureTests explains why tests with a window block on tasks.
        /// </summary>
        readonly MainForm _form = new MainForm();
        readonly MainViewModel _model = new MainViewModel();

        /// <summary> Opens the camera in the model and passes its property changes on as the controller does. </summary>
        void Open(string camera)
        {
            _model.SetDevice(camera);
            // Subscribes after SetDevice, because Device exists only then; from here on every
            // property change reaches the pipeline.
            _model.Device.PropertyChanged += (s, e) => FilterPipelineManager.UpdateParams(e);
        }

        public void Dispose()
        {
            // Device is null in tests that never call Open.
            _model.Device?.Dispose();
            FilterList.SetNewImageSource(null);
            _form.Dispose();
        }

        static ImageDescriptor Frame(ImageType type, int width, byte[] bytes)
        {
            // Height = byte count / width / bytes per pixel, with 2 for Y16, 4 for RGB32 and 1
            // otherwise. Example: RGB32, width 16, 1024 bytes gives 1024 / 16 / 4 = 16 rows.
            var image = new ImageDescriptor(type, width, bytes.Length / width / (type == ImageType.Y16 ? 2 : type == ImageType.RGB32 ? 4 : 1));
            // The bytes are copied in one block from Scan0, so rows line up only when the image's
            // stride equals width times bytes per pixel.
            using (var data = image.GetImageData(ImageLockMode.WriteOnly, false))
                Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            return image;
        }

        static Bitmap ShowAndSnap(ImageDescriptor frame)
        {
            // Shows the frame first, so the snap that follows returns this frame after the current
            // filters; .Result blocks until it is done.
            FilterPipelineManager.UpdateView(frame);
            return FilterPipelineManager.SnapImageAsync().Result;
        }

        static int[] Pixels(Bitmap bmp)
        {
            // Reads pixels in row order: index i is pixel (i % width, i / width).
            return Enumerable.Range(0, bmp.Width * bmp.Height).Select(i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb()).ToArray();
        }

        /// <summary> A colourful 16x16 picture with a fine checker on it. </summary>
        static ImageDescriptor Picture()
        {
            var bmp = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                    bmp.SetPixel(x, y, Color.FromArgb(x * 12 + ((x + y) & 1) * 40, y * 12, 180 - x * 8));
            // The bitmap is disposed once the ImageDescriptor has been built from it.
            using (bmp)
                return new ImageDescriptor(bmp);
        }

        [Theory]
        [InlineData(PropertyID.Brightness, PropertyElementID.Value, 30, false)]
        [InlineData(PropertyID.Contrast, PropertyElementID.Value, 80, false)]
        [InlineData(PropertyID.Gamma, PropertyElementID.Value, 200, false)]
        [InlineData(PropertyID.Hue, PropertyElementID.Value, 120, false)]
        [InlineData(PropertyID.Saturation, PropertyElementID.Value, 0, false)]
        [InlineData(PropertyID.Sharpness, PropertyElementID.Value, 14, false)]
        [InlineData(PropertyID.Denoise, PropertyElementID.Value, 25, false)]
        [InlineData(PropertyID.Vingetting, PropertyElementID.VingettingPower, 1, true)]
        [InlineData(PropertyID.PerspectiveCorrection, PropertyElementID.PerspectiveCorrectionStrength, 100, true)]
        public void AFilterValueChangesTheShownAndSnappedImageAndItsDefaultGivesItBack(PropertyID id, PropertyElementID element, int value, bool switchOn)
        {
            // The first snap, taken with every filter at its default, is the baseline for
            // comparison.
            Open(Camera);
            int[] plain;
            using (var frame = Picture())
            using (var snap = ShowAndSnap(frame))
                plain = Pixels(snap);

            // Vignetting power is set through an absolute value interface; every other row uses a
            // range interface.
            var itf = _model.Device.FindInterface(id, element, element == PropertyElementID.VingettingPower ? PropertyInterfaceID.AbsoluteValue : PropertyInterfaceID.Range);
            // Only the vignetting and perspective correction rows must also be switched on to take
            // effect.
            var sw = switchOn ? _model.Device.FindInterface<SwitchInterface>(id, PropertyElementID.Value) : null;
            try
            {
                if (itf is RangeInterface range)
                    range.Value = value;
                else
                    ((AbsoluteValueInterface)itf).Value = value;
                if (sw != null)
                    sw.Switch = true;
                using (var frame = Picture())
                using (var snap = ShowAndSnap(frame))
                {
                    // The changed value must alter the snap, and the frame the live view shows
                    // must agree with it at (3, 5).
                    Assert.NotEqual(plain, Pixels(snap));
                    ((LiveViewControl)_form.LiveView).UseFrame(shown => Assert.Equal(snap.GetPixel(3, 5).ToArgb(), shown.GetPixel(3, 5).ToArgb()));
                }
            }
            finally
            {
                // Resets in finally, so a failed assertion does not leave a filter active for
                // later tests.
                itf.Reset();
                sw?.Reset();
            }
            using (var frame = Picture())
            using (var snap = ShowAndSnap(frame))
                Assert.Equal(plain, Pixels(snap));
        }

        [Fact]
        public void CraCorrectionEvensOutTheShadingOfTheCalibratedWhiteImage()
        {
            Open(Camera);
            // A white target whose edges come out darker, as a lens shades them.
            var white = Enumerable.Range(0, 256).SelectMany(i =>
            {
                // Level = 240 − 10 × the larger distance from 7.5 in x (i % 16) or y (i / 16). A
                // centre pixel at 0.5 gets 235, and the corner (0, 0) at 7.5 gets 165. The bytes
                // per pixel are three equal colour values followed by alpha 255.
                var level = (byte)(240 - 10 * Math.Max(Math.Abs(i % 16 - 7.5), Math.Abs(i / 16 - 7.5)));
                return new byte[] { level, level, level, 255 };
            }).ToArray();
            // Pushing calibration makes the next frame shown the white reference.
            _model.Device.FindInterface<ButtonInterface>(PropertyID.CRACorrection, PropertyElementID.CRACalibration).Push();
            using (var frame = Frame(ImageType.RGB32, 16, white))
            using (var snap = ShowAndSnap(frame))
                Assert.True(snap.GetPixel(0, 0).R < 170, "the calibration frame itself is not corrected");

            var correction = _model.Device.FindInterface<SwitchInterface>(PropertyID.CRACorrection, PropertyElementID.Value);
            correction.Switch = true;
            try
            {
                using (var frame = Frame(ImageType.RGB32, 16, white))
                using (var snap = ShowAndSnap(frame))
                    Assert.All(Pixels(snap), p => Assert.InRange(Color.FromArgb(p).R, 215, 240));
            }
            finally
            {
                // Switched off in finally, for the same reason the reset is done in the theory
                // above.
                correction.Switch = false;
            }
        }

        [Fact]
        public void DeBayerTurnsABayerY800FrameIntoColourAfterTheCamerasPattern()
        {
            Open(Camera);
            // The pattern below assumes RGGB, so this is checked first.
            Assert.Equal(BayerFormat.RGGB, _model.Device.BayerFormat);
            // A red scene seen through RGGB: only the red sites (even row, even column) are lit.
            var raw = Enumerable.Range(0, 16).Select(i => (byte)(i / 4 % 2 == 0 && i % 2 == 0 ? 200 : 0)).ToArray();
            using (var frame = Frame(ImageType.Y800, 4, raw))
            using (var snap = ShowAndSnap(frame))
                Assert.All(Pixels(snap), p => Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), p));

            // The FilterList filter works the same when it is enabled.
            var deBayer = FilterList.SupportedFilters.OfType<DeBayerFilter>().Single();
            deBayer.Enabled = true;
            try
            {
                using (var frame = Frame(ImageType.Y800, 4, raw))
                    Assert.Equal(ImageType.RGB32, FilterList.NotifyNewImage(frame, new ImageTransformParameters(_model.Device.Source)).Type);
            }
            finally
            {
                deBayer.Enabled = false;
            }
        }

        [Fact]
        public void FrameAveragingMeansTheLastBufferCountFrames()
        {
            var stacking = FilterList.SupportedFilters.OfType<Stacking>().Single();
            stacking.Enabled = true;
            // Averages over the last four frames.
            stacking.BufferCount = 4;
            try
            {
                // Feeds a 2x1 Y800 frame of one level and returns the first output byte.
                byte Run(byte level)
                {
                    using (var frame = Frame(ImageType.Y800, 2, new byte[] { level, level }))
                    using (var data = FilterList.NotifyNewImage(frame, null).GetImageData(ImageLockMode.ReadOnly, false))
                        return Marshal.ReadByte(data.Scan0);
                }
                Assert.Equal(0, Run(0));
                // The window is {0, 200}, so the mean is 100.
                Assert.Equal(100, Run(200));
                Run(0);
                // The window is {0, 200, 0, 200}, so the mean is 400 / 4 = 100.
                Assert.Equal(100, Run(200));
                // Four more bright frames push the dark ones out of the window.
                Run(200); Run(200); Run(200);
                Assert.Equal(200, Run(200));
            }
            finally
            {
                stacking.Enabled = false;
                // Both settings go back to off and 0 before the next test.
                stacking.BufferCount = 0;
                // A blank frame goes straight to Transform after the count is set back.
                using (var frame = Frame(ImageType.Y800, 2, new byte[2]))
                    stacking.Transform(frame, null);
            }
        }

        [Fact]
        public void WdrMergesTheExposuresWhileTheWdrSwitchIsOn()
        {
            // A static switch, so it is cleared in finally.
            AutoWDR.WDREnabled = true;
            try
            {
                // Two 1x1 frames: a dark exposure at 20 and a bright one at 250.
                using (var dark = Frame(ImageType.Y800, 1, new byte[] { 20 }))
                using (var bright = Frame(ImageType.Y800, 1, new byte[] { 250 }))
                {
                    // The dark frame goes first; the result of the bright one is the merge.
                    FilterList.NotifyNewImage(dark, null);
                    using (var data = FilterList.NotifyNewImage(bright, null).GetImageData(ImageLockMode.ReadOnly, false))
                    {
                        byte merged = Marshal.ReadByte(data.Scan0);
                        // The merge must lie strictly between the two inputs.
                        Assert.InRange(merged, 21, 249);
                        // 135 is the plain midpoint (20 + 250) / 2; the merge must fall below it.
                        Assert.True(merged < 135, "the well exposed dark frame weighs more");
                    }
                }
            }
            finally
            {
                AutoWDR.WDREnabled = false;
            }
        }
    }
}
