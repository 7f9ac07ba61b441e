/*
 * Exercises VideoCaptureDevice against cameras described in an XML file named by the
 * BRARERIX_CAMERAS variable, and against a picture file opened as a device. TestCameras is a class
 * fixture shared by all tests in ImageSourceTests. It copies the cameras.xml found beside the test
 * binaries, adds cameras whose driver and sample-info fields drive the Bayer, sensor-index and
 * lost-device cases, points the variable at the copy and waits until the device list shows them.
 * Disposing it points the variable back. Tests open devices by "name (serial)" and drive formats,
 * properties, events and saved state. WaitFor polling and NextFrame let them cope with frames and
 * notices that arrive on other threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using BRARERIX.Image;
using ImageSource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Points the camera stand-in (BRARERIX_CAMERAS) at a copy of its cameras.xml with some test
    /// cameras added, and back at its own file afterwards.
    /// </summary>
    public class TestCameras : IDisposable
    {
        /// <summary>
        /// Name of the camera that CameraRemovedFromTheDescriptionWhileOpenIsLost unplugs. As a
        /// const, that test can open it as Lost + " (43000303)" and compare it with the name the
        /// lost event reports.
        /// </summary>
        public const string Lost = "DMK Lost Simulated";
        /// <summary>
        /// A fresh Guid gives each fixture its own temporary description file, so separate runs do
        /// not write to the same file.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cameras-" + Guid.NewGuid() + ".xml");
        /// <summary>
        /// Loaded once and kept, so Remove edits this same in-memory tree and saves it again
        /// instead of rereading the file.
        /// </summary>
        readonly XDocument _doc = XDocument.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cameras.xml"));

        public TestCameras()
        {
            // The stand-in watches the file only while a control exists; listing makes the factories' one.
            VideoCaptureDevice.Devices.ToList();
            // The added cameras differ in their driver and sample-info fields. Their colorenhance,
            // sensor, name and subclass values are what BayerFormatIsWorkedOutFromTheDriverInfo
            // expects the Bayer pattern to come from, and the two with sample info feed
            // FramesAreTaggedWithTheSensorIndex.
            _doc.Root.Add(
                Camera(Lost, "43000303", -1, null, "Monochrome", 0, null),
                Camera("Bayer By Sensor", "44000001", -2, "SENSOR_TYPE_MT9M034_2", "Color", 0, null),
                Camera("DFx 21AU04", "44000002", -2, null, "Color", 0, null),
                Camera("Bayer By Id", "44000003", -2, null, "Color", 33879, null),
                Camera("Bayer Fixed", "44000004", 0, "SENSOR_TYPE_MT9M034_2", "Color", 0, "0x00D00000"),
                Camera("DMK 33UX250 Simulated", "44000005", -1, null, "Monochrome", 0, "0x00D00000"),
                Camera("Enhance Four", "44000006", 4, null, "Color", 0, null));
            // Last() is Enhance Four, since it was added last above. Only it gets an extra RGB32
            // 800x600 format, which HueIsAvailableOnlyForColourVideo selects.
            _doc.Root.Elements("camera").Last().Add(new XElement("format", new XAttribute("fourcc", "RGB32"), new XAttribute("width", 800), new XAttribute("height", 600)));
            // Saved before the variable is set, so the file already holds the added cameras once
            // the variable names it.
            _doc.Save(Path);
            Environment.SetEnvironmentVariable("BRARERIX_CAMERAS", Path);
            // Waits up to WaitFor's default 5 seconds for one added camera to be listed, so no
            // test starts before the new description has been picked up. A timeout fails the
            // fixture's construction, and with it each test in the class.
            Assert.True(ImageSourceTests.WaitFor(() => VideoCaptureDevice.Devices.Contains("DMK 33UX250 Simulated")));
        }

        /// <summary>
        /// Builds one camera element: a driver element with the given subclass, colorenhance and
        /// devicetype, one Y800 320x240 format and a 30 fps rate. The sensor attribute and the
        /// sampleinfo element are added only for non-null arguments, so the XML leaves them out
        /// rather than holding empty values.
        /// </summary>
        static XElement Camera(string name, string serial, int colorEnhance, string sensor, string deviceType, uint subclass, string sampleInfo)
        {
            var driver = new XElement("driver", new XAttribute("subclass", subclass), new XAttribute("colorenhance", colorEnhance), new XAttribute("devicetype", deviceType));
            if (sensor != null)
                driver.Add(new XAttribute("sensor", sensor));
            var camera = new XElement("camera", new XAttribute("name", name), new XAttribute("serial", serial), driver,
                new XElement("format", new XAttribute("fourcc", "Y800"), new XAttribute("width", 320), new XAttribute("height", 240)),
                new XElement("framerates", "30"));
            // The sample info text is stored under a fixed key. FramesAreTaggedWithTheSensorIndex
            // reads the sensor index from its bits.
            if (sampleInfo != null)
                camera.Add(new XElement("sampleinfo", new XAttribute("key", "0x13370005"), sampleInfo));
            return camera;
        }

        /// <summary>Unplugs a camera by rewriting the file without it.</summary>
        public void Remove(string name)
        {
            // Removes each camera element whose name attribute matches (none, one or several) and
            // saves. A device opened under that name then sees its camera vanish from the watched
            // file.
            _doc.Root.Elements("camera").Where(c => (string)c.Attribute("name") == name).Remove();
            _doc.Save(Path);
        }

        public void Dispose()
        {
            // Clearing the variable sends the device list back to the file beside the test
            // binaries. The following wait for an added camera to leave the list gives the switch
            // time to take effect, and its result is not checked. Only after that is the copy
            // deleted.
            Environment.SetEnvironmentVariable("BRARERIX_CAMERAS", null);
            ImageSourceTests.WaitFor(() => !VideoCaptureDevice.Devices.Contains("Bayer Fixed"));
            File.Delete(Path);
        }
    }

    /// <summary>
    /// xUnit builds one TestCameras before the first test of this class and disposes it after the
    /// last. All tests therefore see the same added cameras, and the Lost camera stays gone once
    /// its test removes it.
    /// </summary>
    public class ImageSourceTests : IClassFixture<TestCameras>
    {
        /// <summary>
        /// Opened by the "name (serial)" form listed in UniqueDeviceList; Devices lists the plain
        /// name without the serial.
        /// </summary>
        const string Color = "DFK Simulated Color (41000101)";
        const string Mono = "DMK Simulated Mono (42000202)";

        readonly TestCameras _cameras;

        public ImageSourceTests(TestCameras cameras)
        {
            _cameras = cameras;
        }

        /// <summary>
        /// Polls condition every 50 ms until it returns true or the time is up. The condition is
        /// checked before any sleep, so one that is already true returns at once. A timeout returns
        /// false rather than throwing, so each caller decides whether to assert. With 1000 ms,
        /// about 20 checks run before false.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Starts live video and returns the first frame's type, size and sensor index.</summary>
        static (ImageType Type, Size Size, uint ID) NextFrame(VideoCaptureDevice device)
        {
            // got lets the handler keep only the first frame. Frames that arrive before the
            // handler is removed see it already set and are ignored, so frame is written once.
            var got = new ManualResetEventSlim();
            (ImageType, Size, uint) frame = default;
            EventHandler<ImageReadyEventArgs> handler = (s, e) =>
            {
                if (!got.IsSet)
                {
                    frame = (e.ImageDescriptor.Type, e.ImageDescriptor.Size, e.ImageDescriptor.ID);
                    got.Set();
                }
            };
            device.ImageReady += handler;
            device.Start();
            // Allows three seconds for a frame. The device is started but not stopped here, so it
            // keeps streaming until its caller disposes it.
            Assert.True(got.Wait(3000), "no frame");
            device.ImageReady -= handler;
            return frame;
        }

        /// <summary>
        /// Looks up the interface for one property element and fails the test if the device lacks
        /// it. Callers thus get a non-null interface they can cast to the IC types.
        /// </summary>
        static T Find<T>(VideoCaptureDevice device, PropertyID id, PropertyElementID element) where T : PropertyInterface
        {
            var itf = device.FindInterface<T>(id, element);
            Assert.NotNull(itf);
            return itf;
        }

        [Fact]
        public void ListsTheCamerasWithSerialsAndTheImageImport()
        {
            // Devices holds plain names, including the image import entry; UniqueDeviceList adds
            // the serial in brackets.
            Assert.Contains("Import Image", VideoCaptureDevice.Devices);
            Assert.Contains("DFK Simulated Color", VideoCaptureDevice.Devices);
            var unique = VideoCaptureDevice.UniqueDeviceList.ToList();
            Assert.Contains(Color, unique);
            Assert.Contains(Mono, unique);
            Assert.Contains("Import Image", unique);
        }

        [Fact]
        public void ImageFileIsReplayedAboutEvery100msUntilPausedOrDisposed()
        {
            // A 40x30 PNG with a red top-left pixel, opened as a device by its path, so the
            // replayed frames and a snapshot can be checked against a known size and colour.
            string png = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new Bitmap(40, 30))
            {
                bitmap.SetPixel(0, 0, System.Drawing.Color.Red);
                bitmap.Save(png);
            }
            int frames = 0;
            var device = new VideoCaptureDevice(png);
            device.ImageReady += (s, e) => Interlocked.Increment(ref frames);
            Assert.Equal(new Size(40, 30), device.VideoFormatCurrent);

            // With a frame about every 100 ms, one second gives roughly 10. The range 5 to 11
            // leaves room for a slow start and timer jitter.
            Thread.Sleep(1000);
            Assert.InRange(frames, 5, 11);
            using (var snap = device.SnapImage())
            {
                Assert.Equal(new Size(40, 30), snap.Size);
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), snap.GetPixel(0, 0).ToArgb());
            }

            // The 200 ms sleep lets a frame already in flight land before the count is taken. The
            // count must then stay fixed for 400 ms while paused, and rise within a second after
            // unpausing.
            device.Pause = true;
            Thread.Sleep(200);
            int paused = frames;
            Thread.Sleep(400);
            Assert.Equal(paused, frames);
            device.Pause = false;
            Assert.True(WaitFor(() => frames > paused, 1000));

            // The same check after Dispose: once disposed, the device must raise no more frames.
            device.Dispose();
            Thread.Sleep(200);
            int disposed = frames;
            Thread.Sleep(400);
            Assert.Equal(disposed, frames);
            File.Delete(png);
        }

        [Fact]
        public void OpenedCameraHasItsPropertiesBuilt()
        {
            using (var device = new VideoCaptureDevice(Color))
            {
                var ids = device.Properties.Select(p => p.ID).ToList();
                // Assert.Subset takes the superset first, so this passes when all nine listed IDs
                // are among the device's property IDs; the device may have more.
                Assert.Subset(new HashSet<PropertyID>(ids), new HashSet<PropertyID> {
                    PropertyID.BinningSkipping, PropertyID.VideoFormat, PropertyID.Framerate, PropertyID.Brightness,
                    PropertyID.Exposure, PropertyID.WhiteBalance, PropertyID.ToneMapping, PropertyID.ImageAverage, PropertyID.WDR });
                // No property ID may appear twice in the property list.
                Assert.Equal(ids.Count, ids.Distinct().Count());
                Assert.Equal("Image Average", device.Properties.First(p => p.ID == PropertyID.ImageAverage).Name);
                Assert.Equal("41000101", device.SerialNumber);
            }
        }

        // Y16 and Y800 keep their grey sink, and Y16 frames are converted to RGB32 by the frame
        // filter; every other format arrives as RGB32.
        [Theory]
        [InlineData(Color, "Y800 (640x480)", ImageType.Y800)]
        [InlineData(Color, "RGB24 (1024x768)", ImageType.RGB32)]
        [InlineData(Mono, "Y16 (640x480)", ImageType.RGB32)]
        public void LiveFramesHaveTheChosenFormat(string camera, string format, ImageType type)
        {
            using (var device = new VideoCaptureDevice(camera))
            {
                device.VideoFormat = format;
                var frame = NextFrame(device);
                Assert.Equal(type, frame.Type);
                // "Y800 (640x480)" splits into "Y800 ", "640", "480" and an empty string, so items
                // 1 and 2 are the width and height.
                var size = format.Split('(', 'x', ')');
                Assert.Equal(new Size(int.Parse(size[1]), int.Parse(size[2])), frame.Size);
            }
        }

        // The frame filter reads the sensor index from bits 22-23 of the driver's sample info on
        // x250/x252 devices and from bits 20-21 on the others.
        [Theory]
        [InlineData("DMK 33UX250 Simulated (44000005)", 3u)]
        [InlineData("Bayer Fixed (44000004)", 1u)]
        public void FramesAreTaggedWithTheSensorIndex(string camera, uint id)
        {
            // Both cameras carry 0x00D00000. Bits 22-23 of that value are binary 11, giving 3 for
            // the x250 camera; bits 20-21 are 01, giving 1 for Bayer Fixed.
            using (var device = new VideoCaptureDevice(camera))
                Assert.Equal(id, NextFrame(device).ID);
        }

        // Each camera converts its Y16 frames into a buffer of its own, so a camera's frames are
        // never overwritten by another camera streaming at the same time.
        [Fact]
        public void TwoSixteenBitCamerasStreamingAtOnceKeepTheirFramesApart()
        {
            // One list per camera, both under one lock, because the two handlers may run on other
            // threads.
            var frames = new[] { new List<ImageDescriptor>(), new List<ImageDescriptor>() };
            using (var first = new VideoCaptureDevice(Mono))
            using (var second = new VideoCaptureDevice(Mono))
            {
                first.ImageReady += (s, e) => { lock (frames) frames[0].Add(e.ImageDescriptor); };
                second.ImageReady += (s, e) => { lock (frames) frames[1].Add(e.ImageDescriptor); };
                first.Start();
                second.Start();
                // Waits until each camera has delivered at least three frames, so both have
                // streamed while the other was running.
                Assert.True(WaitFor(() => { lock (frames) return frames[0].Count > 2 && frames[1].Count > 2; }));
                // Intersect compares by ImageDescriptor's own equality. An empty result means
                // neither camera delivered a descriptor that the other also delivered.
                lock (frames)
                    Assert.Empty(frames[0].Intersect(frames[1]));
            }
        }

        [Theory]
        [InlineData(Mono, BayerFormat.MONO)]                                // monochrome device
        [InlineData("Bayer By Sensor (44000001)", BayerFormat.GRBG)]        // application decides: sensor
        [InlineData("DFx 21AU04 (44000002)", BayerFormat.GBRG)]             // ... device name
        [InlineData("Bayer By Id (44000003)", BayerFormat.GBRG)]            // ... device subclass
        [InlineData("Bayer Fixed (44000004)", BayerFormat.BGGR)]            // the driver's pattern
        [InlineData("Enhance Four (44000006)", BayerFormat.MONO)]           // a value it doesn't name
        public void BayerFormatIsWorkedOutFromTheDriverInfo(string camera, BayerFormat bayer)
        {
            using (var device = new VideoCaptureDevice(camera))
                Assert.Equal(bayer, device.BayerFormat);
        }

        [Fact]
        public void ChosenFormatRateBinningNormAndChannelAreAppliedAndTheSizeFollows()
        {
            using (var device = new VideoCaptureDevice(Mono))
            {
                // ic is read back alongside the device's own properties, to check that rate, norm
                // and channel reached the source's IC object.
                var ic = ((ICImageSource)device.Source).IC;
                device.Start();
                // The format is changed while live video runs. The size and the running flag
                // checked next show the change applied without the stream stopping.
                device.VideoFormat = "Y800 (640x480)";
                Assert.Equal(new Size(640, 480), device.VideoFormatCurrent);
                Assert.True(device.LiveVideoRunning);

                device.Framerate = "15";
                Assert.Equal(15f, ic.DeviceFrameRate);

                Assert.Equal(new[] { "Binning Disabled", "Binning 2x", "Skipping 4x" }, device.BinningSkippingModes);
                // Binning 2x halves 640x480 to 320x240 and rewrites the format string to match,
                // and the next live frame has that size too. Skipping 4x divides by four, giving
                // 160x120; disabling gives 640x480 back.
                device.BinningSkipping = "Binning 2x";
                Assert.Equal("Y800 (320x240)", device.VideoFormat);
                Assert.Equal(new Size(320, 240), device.VideoFormatCurrent);
                Assert.Equal(new Size(320, 240), NextFrame(device).Size);
                device.BinningSkipping = "Skipping 4x";
                Assert.Equal(new Size(160, 120), device.VideoFormatCurrent);
                device.BinningSkipping = "Binning Disabled";
                Assert.Equal(new Size(640, 480), device.VideoFormatCurrent);

                // Norm and channel are checked through ic, and live video must still be running
                // after both are set.
                Assert.Equal(new[] { "NTSC_M", "PAL_B", "PAL_N" }, device.VideoNorms);
                device.VideoNorm = "PAL_B";
                device.InputChannel = "S-Video";
                Assert.Equal("PAL_B", ic.VideoNorm);
                Assert.Equal("S-Video", ic.InputChannel);
                Assert.True(device.LiveVideoRunning);
            }
        }

        [Fact]
        public void ChoicesTheDeviceLacksAreRefused()
        {
            // An unknown camera name fails at construction.
            Assert.ThrowsAny<Exception>(() => new VideoCaptureDevice("No Such Camera"));
            using (var device = new VideoCaptureDevice(Mono))
            {
                // Each refused choice must throw, and the format read here must still hold
                // afterwards, so a failed set leaves the device as it was.
                string format = device.VideoFormat;
                Assert.ThrowsAny<Exception>(() => device.VideoFormat = "Y800 (1x1)");
                Assert.ThrowsAny<Exception>(() => device.BinningSkipping = "Binning 3x");
                Assert.ThrowsAny<Exception>(() => device.VideoNorm = "SECAM");
                Assert.Equal(format, device.VideoFormat);
            }
            // The colour camera has no video norm, so VideoNormAvailable is false.
            using (var device = new VideoCaptureDevice(Color))
                Assert.False(device.VideoNormAvailable);
        }

        [Fact]
        public void ValuesAreSetThroughEachInterfaceWithVetoableEvents()
        {
            using (var device = new VideoCaptureDevice(Color))
            {
                var events = new List<string>();
                // Both handlers log to one list under a lock. take returns the log and clears it,
                // so each block checks only its own events.
                device.PropertyBeforeChange += (s, e) => { lock (events) events.Add("before " + e.PropertyID + " " + e.ElementID + " " + e.Value); };
                device.PropertyChanged += (s, e) => { lock (events) events.Add("changed " + e.PropertyID + " " + e.ElementID); };
                Func<string[]> take = () => { lock (events) { var all = events.ToArray(); events.Clear(); return all; } };

                var red = (ICRangeInterface)Find<RangeInterface>(device, PropertyID.WhiteBalance, PropertyElementID.WhiteBalanceRed);
                red.Value = 100;
                Assert.Equal(100, red.VCDRangeInterface.Value);
                Assert.Equal(new[] { "before WhiteBalance WhiteBalanceRed 100", "changed WhiteBalance WhiteBalanceRed" }, take());

                // Setting Cancel in the before-change event stops the set. The wrapper and the
                // device both keep 100, and only the before event is logged, with no changed
                // event.
                EventHandler<PropertyUpdateEventArgs> veto = (s, e) => e.Cancel = true;
                device.PropertyBeforeChange += veto;
                red.Value = 10;
                device.PropertyBeforeChange -= veto;
                Assert.Equal(100, red.Value);
                Assert.Equal(100, red.VCDRangeInterface.Value);
                Assert.Equal(new[] { "before WhiteBalance WhiteBalanceRed 10" }, take());

                // The device gets an absolute value clamped to its range.
                var exposure = (ICAbsoluteValueInterface)Find<AbsoluteValueInterface>(device, PropertyID.Exposure, PropertyElementID.Value);
                exposure.Value = 5;
                // Asking for 5 leaves 2 on the device, compared to six decimals.
                Assert.Equal(2, exposure.VCDAbsInterface.Value, 6);

                var auto = (ICSwitchInterface)Find<SwitchInterface>(device, PropertyID.Gain, PropertyElementID.Auto);
                auto.Switch = true;
                Assert.True(auto.VCDSwitchProperty.Switch);
                // Switched back off before the device closes, because other tests open this camera
                // again.
                auto.Switch = false;

                var average = Find<ListValueInterface>(device, PropertyID.ImageAverage, PropertyElementID.Value);
                average.Value = "4 Frames";
                Assert.Equal("4 Frames", average.Value);

                // Clears the log before the push. Entry 1 must then be the changed event that the
                // one-push raises. After that, Update rereads red, which now holds 64 instead of
                // the 100 set earlier.
                take();
                Find<ButtonInterface>(device, PropertyID.WhiteBalance, PropertyElementID.OnePush).Push();
                Assert.Equal("changed WhiteBalance OnePush", take()[1]);
                red.Update();
                Assert.Equal(64, red.Value);

                // The source rebuilds its sink on the format's changing event.
                Find<ListValueInterface>(device, PropertyID.VideoFormat, PropertyElementID.Value).PropertyChanging +=
                    (s, e) => { lock (events) events.Add("changing " + e.PropertyID); };
                device.VideoFormat = "Y800 (640x480)";
                // Only VideoFormat entries are compared: before, then the format interface's
                // changing event, then changed, in that order.
                Assert.Equal(new[] { "before VideoFormat Value Y800 (640x480)", "changing VideoFormat", "changed VideoFormat Value" },
                    take().Where(e => e.Contains("VideoFormat")));
                device.BinningSkipping = "Binning 2x";
                // A binning change raises its own changed event for BinningSkipping.
                Assert.Contains("changed BinningSkipping Value", take());
            }
        }

        // Hue and saturation need colour: a grey format counts as colour only on a Bayer device.
        [Theory]
        [InlineData(Mono, "Y800 (640x480)", false)]
        [InlineData(Color, "Y800 (640x480)", true)]
        [InlineData(Color, "RGB32 (640x480)", true)]
        [InlineData("Enhance Four (44000006)", "RGB32 (800x600)", true)]
        public void HueIsAvailableOnlyForColourVideo(string camera, string format, bool available)
        {
            // Enhance Four has colorenhance 4 and the RGB32 800x600 format the fixture added, and
            // still counts as colour video.
            using (var device = new VideoCaptureDevice(camera))
            {
                device.VideoFormat = format;
                Assert.Equal(available, Find<RangeInterface>(device, PropertyID.Hue, PropertyElementID.Value).Available);
            }
        }

        [Fact]
        public void GammaIsAvailableOnlyWhileToneMappingIsOff()
        {
            using (var device = new VideoCaptureDevice(Mono))
            {
                var toneMapping = Find<SwitchInterface>(device, PropertyID.ToneMapping, PropertyElementID.Value);
                var gamma = Find<RangeInterface>(device, PropertyID.Gamma, PropertyElementID.Value);
                // Gamma's availability must follow the tone-mapping switch in both directions.
                toneMapping.Switch = true;
                Assert.False(gamma.Available);
                toneMapping.Switch = false;
                Assert.True(gamma.Available);
            }
        }

        [Fact]
        public void SavedStateLoadsIntoAFreshlyOpenedDevice()
        {
            // GetTempFileName creates an empty file. SaveDeviceState writes into it, and the file
            // is deleted at the end.
            string file = System.IO.Path.GetTempFileName();
            using (var device = new VideoCaptureDevice(Mono))
            {
                device.VideoFormat = "Y800 (640x480)";
                device.VideoNorm = "PAL_N";
                Find<AbsoluteValueInterface>(device, PropertyID.Exposure, PropertyElementID.Value).Value = 0.25;
                Find<SwitchInterface>(device, PropertyID.Gain, PropertyElementID.Auto).Switch = true;
                Find<RangeInterface>(device, PropertyID.Brightness, PropertyElementID.Value).Value = 10;
                device.SaveDeviceState(file);

                // The camera keeps its values between openings, so they are changed back.
                device.VideoFormat = "Y16 (1024x768)";
                device.VideoNorm = "NTSC_M";
                Find<AbsoluteValueInterface>(device, PropertyID.Exposure, PropertyElementID.Value).Value = 0.02;
                Find<SwitchInterface>(device, PropertyID.Gain, PropertyElementID.Auto).Switch = false;
            }
            using (var device = new VideoCaptureDevice(Mono))
            {
                // A fresh device must get back the format, norm, exposure, gain auto and
                // brightness from the file, with VideoFormatCurrent following the loaded format.
                device.LoadDeviceState(file);
                Assert.Equal("Y800 (640x480)", device.VideoFormat);
                Assert.Equal(new Size(640, 480), device.VideoFormatCurrent);
                Assert.Equal("PAL_N", device.VideoNorm);
                Assert.Equal(0.25, Find<AbsoluteValueInterface>(device, PropertyID.Exposure, PropertyElementID.Value).Value, 6);
                Assert.True(Find<SwitchInterface>(device, PropertyID.Gain, PropertyElementID.Auto).Switch);
                Assert.Equal(10, Find<RangeInterface>(device, PropertyID.Brightness, PropertyElementID.Value).Value);
                // Gain auto is turned off again, so the next opening of this camera does not start
                // with it on.
                Find<SwitchInterface>(device, PropertyID.Gain, PropertyElementID.Auto).Switch = false;
            }
            File.Delete(file);
        }

        [Fact]
        public void LoadingSkipsUnknownEntriesAndValuesThatDoNotParse()
        {
            string file = System.IO.Path.GetTempFileName();
            using (var device = new VideoCaptureDevice(Mono))
            {
                var norm = device.Properties.First(p => p.ID == PropertyID.VideoNorm);
                var normItf = norm.Elements.First().Interfaces.First();
                var exposure = device.Properties.First(p => p.ID == PropertyID.Exposure).Elements.First(e => e.ID == PropertyElementID.Value);
                var exposureItf = exposure.Interfaces.First(i => i.ID == PropertyInterfaceID.AbsoluteValue);
                // entry builds one saved record of the shape LoadDeviceState reads: P holds the
                // property Guid, and E holds the element and interface Guids and the value text.
                Func<Guid, Guid, Guid, string, XElement> entry = (item, element, itf, value) => new XElement("P", new XAttribute("Item", item),
                    new XElement("E", new XAttribute("Element", element), new XAttribute("Interface", itf), value));
                // Three entries in order: a valid PAL_N for the norm, then PAL_B under a random
                // property Guid, then exposure with "fast". The norm ending as PAL_N shows that
                // the later unknown entry was skipped rather than applied.
                new XDocument(new XElement("Properties",
                    entry(norm.Guid, normItf.Element.Guid, normItf.Guid, "PAL_N"),
                    entry(Guid.NewGuid(), normItf.Element.Guid, normItf.Guid, "PAL_B"),
                    entry(exposure.Property.Guid, exposure.Guid, exposureItf.Guid, "fast"))).Save(file);
                double before = ((AbsoluteValueInterface)exposureItf).Value;

                device.LoadDeviceState(file);
                Assert.Equal("PAL_N", device.VideoNorm);
                // The unparsable "fast" must leave the exposure read before loading unchanged.
                Assert.Equal(before, ((AbsoluteValueInterface)exposureItf).Value);
            }
            File.Delete(file);
        }

        [Fact]
        public void ResetRestoresDefaultsButKeepsFormatAndRate()
        {
            using (var device = new VideoCaptureDevice(Mono))
            {
                device.VideoFormat = "Y800 (640x480)";
                device.Framerate = "15";
                device.VideoNorm = "PAL_B";
                var exposure = Find<AbsoluteValueInterface>(device, PropertyID.Exposure, PropertyElementID.Value);
                exposure.Value = 0.3;
                var auto = Find<SwitchInterface>(device, PropertyID.Exposure, PropertyElementID.Auto);
                auto.Switch = false;
                var toneMapping = Find<SwitchInterface>(device, PropertyID.ToneMapping, PropertyElementID.Value);
                toneMapping.Switch = false;
                Find<ListValueInterface>(device, PropertyID.ImageAverage, PropertyElementID.Value).Value = "8 Frames";

                // ResetProperties keeps the 640x480 format and the rate of 15. It puts the norm
                // back to NTSC_M, exposure to 0.02 and image average to Disabled.
                device.ResetProperties();
                Assert.Equal("Y800 (640x480)", device.VideoFormat);
                Assert.Equal("15", device.Framerate);
                Assert.Equal("NTSC_M", device.VideoNorm);
                Assert.Equal(0.02, exposure.Value, 6);
                Assert.Equal("Disabled", Find<ListValueInterface>(device, PropertyID.ImageAverage, PropertyElementID.Value).Value);
                // Automatic switches are turned on; tone mapping returns to its own default (on).
                Assert.True(auto.Switch);
                Assert.True(toneMapping.Switch);
                // Exposure auto is switched off again because the reset turned it on.
                auto.Switch = false;
            }
        }

        [Fact]
        public void CameraRemovedFromTheDescriptionWhileOpenIsLost()
        {
            // The name plus its serial opens the camera that this test removes from the fixture's
            // file.
            using (var device = new VideoCaptureDevice(TestCameras.Lost + " (43000303)"))
            {
                var lost = new ManualResetEventSlim();
                string name = null;
                // The handler stores the name and sets the event, so the test thread can wait for
                // a lost notice that may arrive on another thread.
                device.DeviceLost += (s, e) => { name = e.DeviceName; lost.Set(); };
                device.Start();

                // Removing the camera from the watched file unplugs it. The event must fire within
                // 5 seconds with the plain name, the device must then report itself invalid, and
                // the list must drop the name.
                _cameras.Remove(TestCameras.Lost);
                Assert.True(lost.Wait(5000));
                Assert.Equal(TestCameras.Lost, name);
                Assert.False(device.DeviceValid);
                Assert.True(WaitFor(() => !VideoCaptureDevice.Devices.Contains(TestCameras.Lost)));
            }
        }
    }
}
