/*
 * Helpers build a unique temp folder (TempDir), a 2x1 red-blue bitmap (RedBlue) and a window
 * showing that bitmap (ShowFrame). After ShowFrame, snaps from FilterPipelineManager and the
 * plugin context's transformed image hold that red-blue frame. The tests call ImageUtil,
 * MainViewModel, PropertyDialog and PluginContext directly. Results written on other threads, such
 * as saved snaps and error events, are polled with ImageSourceTests.WaitFor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BRARERIX.Image;
using BRARERIX.Ui;
using ICCapture.Net;
using ICCapture.Net.Filter;
using ImageSource;
using Xunit;

#pragma warning disable xUnit1031 // Tests with a window block on tasks; see ShowFrame.

namespace Tests
{
    /// <summary>
    /// ICCapture's model side: snap saving, rotation and flips, the settings files, the filter
    /// pipeline and the plugin context. Tests that use the filter pipeline's registered view or the
    /// main window share the "ICCapture" collection, so they do not run at the same time.
    /// </summary>
    [Collection("ICCapture")]
    public class ICCaptureModelTests
    {
        /// <summary>
        /// The simulated camera, which needs no hardware.
        /// </summary>
        const string Camera = "DFK Simulated Color (41000101)";

        static string TempDir()
        {
            // "N" formats the GUID as 32 hex digits without hyphens, so each call gets a fresh
            // folder.
            var dir = Path.Combine(Path.GetTempPath(), "iccapture-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary> Two pixels side by side: red, then blue. </summary>
        static Bitmap RedBlue()
        {
            // A fixed ARGB format, so GetPixel returns exactly the colours set.
            var bmp = new Bitmap(2, 1, PixelFormat.Format32bppArgb);
            bmp.SetPixel(0, 0, Color.Red);
            bmp.SetPixel(1, 0, Color.Blue);
            return bmp;
        }

        /// <summary>
        /// Registers a new main window and shows it a red-blue frame. Tests with a window wait on
        /// tasks instead of awaiting them: the window installs a WinForms synchronization context,
        /// and without a message loop an await would never resume.
        /// </summary>
        static MainForm ShowFrame()
        {
            // The window is created before the frame is shown.
            var form = new MainForm();
            using (var bmp = RedBlue())
            using (var frame = new ImageDescriptor(bmp))
            {
                // The frame and bitmap are disposed after this call, yet later snaps still return
                // red at (0, 0).
                FilterPipelineManager.UpdateView(frame);
            }
            return form;
        }

        [Fact]
        public void SaveImageUsesTheExtensionsEncoderAndTheJpegQuality()
        {
            var dir = TempDir();
            // The fixed seed gives the same noise on every run; noise compresses poorly, so the
            // JPEG size depends clearly on quality.
            var random = new Random(1);
            using (var bmp = new Bitmap(64, 64))
            {
                for (int y = 0; y < 64; y++)
                    for (int x = 0; x < 64; x++)
                        bmp.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));

                // The saved file's RawFormat must match the encoder for its extension.
                foreach (var (ext, format) in new[] { (".jpg", ImageFormat.Jpeg), (".png", ImageFormat.Png), (".bmp", ImageFormat.Bmp), (".tif", ImageFormat.Tiff) })
                {
                    ImageUtil.SaveImage(bmp, Path.Combine(dir, "a" + ext), 90);
                    using (var back = Image.FromFile(Path.Combine(dir, "a" + ext)))
                        Assert.Equal(format.Guid, back.RawFormat.Guid);
                }
                ImageUtil.SaveImage(bmp, Path.Combine(dir, "low.jpg"), 5);
                // Quality 5 must give a smaller file than quality 90 for the same image.
                Assert.True(new FileInfo(Path.Combine(dir, "low.jpg")).Length < new FileInfo(Path.Combine(dir, "a.jpg")).Length);

                // An unknown extension is refused with UnknownImageFormatException.
                Assert.Throws<UnknownImageFormatException>(() => ImageUtil.SaveImage(bmp, Path.Combine(dir, "a.xyz"), 90));
                // ThrowsAny also accepts IOException subclasses, since the folder does not exist.
                Assert.ThrowsAny<IOException>(() => ImageUtil.SaveImage(bmp, Path.Combine(dir, "missing", "a.png"), 90));
            }
        }

        [Fact]
        public void TransformBitmapRotatesClockwiseThenFlips()
        {
            using (var src = RedBlue())
            {
                using (var turned = ImageUtil.TransformBitmap(src, 90, false, false))
                {
                    // A 2x1 image turned a quarter turn is 1x2, and clockwise puts the left, red
                    // pixel on top.
                    Assert.Equal(new Size(1, 2), turned.Size);
                    Assert.Equal(Color.Red.ToArgb(), turned.GetPixel(0, 0).ToArgb());
                }
                // The flip applies to the turned image: top and bottom swap after the quarter turn.
                using (var turnedFlipped = ImageUtil.TransformBitmap(src, 90, true, false))
                    Assert.Equal(Color.Blue.ToArgb(), turnedFlipped.GetPixel(0, 0).ToArgb());
                // Turned the other way, the right, blue pixel goes on top.
                using (var back = ImageUtil.TransformBitmap(src, -90, false, false))
                    Assert.Equal(Color.Blue.ToArgb(), back.GetPixel(0, 0).ToArgb());
                // The fourth argument mirrors left and right: blue moves to x = 0.
                using (var mirrored = ImageUtil.TransformBitmap(src, 0, false, true))
                    Assert.Equal(Color.Blue.ToArgb(), mirrored.GetPixel(0, 0).ToArgb());
            }
            // A null bitmap gives null, with no exception.
            Assert.Null(ImageUtil.TransformBitmap(null, 90, true, true));
        }

        [Fact]
        public void SettingsFilesRoundTripThroughTheModel()
        {
            // Reads the settings folder from a model before the files are removed.
            var dir = new MainViewModel().ProgramPath;
            var files = new[] { Path.Combine(dir, "config.xml"), Path.Combine(dir, "sequence.xml"), Path.Combine(dir, "DFK Simulated Color_41000101.xml") };
            // If the camera's settings file already exists, it is dropped from the list, so
            // neither cleanup deletes it.
            if (File.Exists(files[2]))
                files = files.Take(2).ToArray();
            // Removes the settings so the model below starts from its defaults.
            Array.ForEach(files, File.Delete);
            try
            {
                var model = new MainViewModel();
                // No config.xml: the live view is not turned (this was a null transform before).
                Assert.Equal(0, model.ImageTransform.Angle);
                // The default sequence settings report version "1.3".
                Assert.Equal("1.3", model.SequenceSettings.Version);
                model.SequenceSettings.JpegQuality = 42;
                // Attribute 1 is the timestamp attribute, as the cast below requires.
                model.SequenceSettings.Attributes[1].Enabled = true;
                ((SequenceSettingsTimeStampAttribute)model.SequenceSettings.Attributes[1]).Mode = TimestampMode.YY_MM_DD_HH_MM_SS;
                model.ImageTransform = new ICCapture.Net.Transform { Angle = 270, HFlip = true };
                model.SetDevice(Camera);
                // Close writes the settings that the second model reads back.
                model.Close();

                var back = new MainViewModel();
                Assert.Equal(Camera, back.DeviceName);
                Assert.Equal(270, back.ImageTransform.Angle);
                Assert.True(back.ImageTransform.HFlip);
                Assert.Equal(42, back.SequenceSettings.JpegQuality);
                // The order of the attributes survives the round trip: index, timestamp, measure.
                Assert.Equal(new[] { typeof(SequenceSettingsIndexAttribute), typeof(SequenceSettingsTimeStampAttribute), typeof(SequenceSettingsMeasureAttribute) },
                    back.SequenceSettings.Attributes.Select(a => a.GetType()));
                Assert.True(back.SequenceSettings.Attributes[1].Enabled);
                Assert.Equal(TimestampMode.YY_MM_DD_HH_MM_SS, ((SequenceSettingsTimeStampAttribute)back.SequenceSettings.Attributes[1]).Mode);
            }
            finally
            {
                // Other tests start the program from the same settings folder.
                Array.ForEach(files, File.Delete);
            }
        }

        [Fact]
        public void SnapsAreSavedThroughTheModelAndUnknownExtensionsReportAnError()
        {
            var dir = TempDir();
            using (var form = ShowFrame())
            {
                var model = new MainViewModel();
                // Stays null unless the model raises Error.
                ICCapture.Net.ErrorEventArgs error = null;
                model.Error += (s, e) => error = e;

                // As the sequence thread does it: off the UI thread.
                Task.Run(() => model.SaveImageFromSnapTask(Path.Combine(dir, "snap.png"), FilterPipelineManager.SnapImageAsync())).Wait();
                // Polls until the file can be opened and shows red at (0, 0); while it is missing
                // or incomplete, opening it throws ArgumentException and the poll tries again.
                Assert.True(ImageSourceTests.WaitFor(() =>
                {
                    try { using (var saved = new Bitmap(Path.Combine(dir, "snap.png"))) return saved.GetPixel(0, 0).ToArgb() == Color.Red.ToArgb(); }
                    catch (ArgumentException) { return false; }
                }));
                // A good save raises no error.
                Assert.Null(error);

                // The .xyz extension goes through the same path but must fail.
                Task.Run(() => model.SaveImageFromSnapTask(Path.Combine(dir, "snap.xyz"), FilterPipelineManager.SnapImageAsync())).Wait();
                Assert.True(ImageSourceTests.WaitFor(() => error != null));
                // The failure arrives as an error event carrying ErrorID.Unknown and the
                // UnknownImageFormatException.
                Assert.Equal(ErrorID.Unknown, error.ID);
                Assert.IsType<UnknownImageFormatException>(error.Exception);
            }
        }

        [Fact]
        public void EveryFilterTheControllerLooksUpIsListedOnceWithItsExportAttribute()
        {
            // Each of these four types must appear exactly once in the list.
            foreach (var type in new[] { typeof(Stacking), typeof(ToneMappingY), typeof(WdrFilter), typeof(DeBayerFilter) })
                Assert.Single(FilterList.SupportedFilters, f => f.GetType() == type);
            // Each listed filter carries one export attribute on its own type, since inherited
            // attributes are not counted.
            Assert.All(FilterList.SupportedFilters, f => Assert.Single(f.GetType().GetCustomAttributes(typeof(ImageTransformExportAttribute), false)));
        }

        [Fact]
        public void PropertyDialogControllerMakesARowPerInterfaceAndWritesEditsToTheDevice()
        {
            using (var device = new VideoCaptureDevice(Camera))
            using (var dialog = new PropertyDialog())
            {
                // The controller is not kept in a variable; the test then works only through the
                // dialog.
                new PropertyDialogDesign.PropertyDialogController(dialog, device);
                dialog.Reset();
                // Expects one row for each interface of each element of each property.
                Assert.Equal(device.Properties.SelectMany(p => p.Elements).Sum(e => e.Interfaces.Count()), dialog.AllElements.Count());

                var row = dialog.AllElements.Single(r => r.Interface.Element.Property.ID == PropertyID.Gain && r.Interface is RangeInterface);
                // Setting the spin box writes the value to the device's gain at once.
                row.Controls.OfType<NumericUpDown>().Single().Value = 200;
                Assert.Equal(200, ((RangeInterface)row.Interface).Value);
            }
        }

        [Fact]
        public void PluginContextPassesEventsAndMenusOnAndOwnsItsTransformedImage()
        {
            using (var form = ShowFrame())
            {
                var context = new PluginContext(form, new MainViewModel());
                MouseEventArgs moved = null;
                KeyEventArgs released = null;
                int devicesChanged = 0;
                context.MouseMove += (s, e) => moved = e;
                context.KeyUp += (s, e) => released = e;
                context.DeviceChanged += (s, e) => devicesChanged++;

                var move = new MouseEventArgs(MouseButtons.None, 0, 3, 4, 0);
                context.OnMouseMove(move);
                var key = new KeyEventArgs(Keys.F5);
                context.OnKeyUp(key);
                context.OnDeviceChanged();
                // The context passes on the same event arguments objects, not copies.
                Assert.Same(move, moved);
                Assert.Same(key, released);
                Assert.Equal(1, devicesChanged);

                var button = context.AddMenuButton("PluginTab", "PluginGroup", "Go");
                // The button returned is the same control the window holds under that tab, group
                // and name.
                Assert.Same(button, form.GetMenuControl<MenuButton>("PluginTab", "PluginGroup", "Go"));

                var first = context.GetTransformedImage();
                Assert.Equal(Color.Red.ToArgb(), first.GetPixel(0, 0).ToArgb());
                var second = context.GetTransformedImage();
                // The second image is the untransformed 2x1 red-blue frame.
                Assert.Equal(2, second.Width);
                // Getting a second image disposes the first, and a disposed Bitmap throws
                // ArgumentException on Width.
                Assert.Throws<ArgumentException>(() => first.Width);
            }
        }
    }
}
