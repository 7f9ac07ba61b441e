/*
 * Tests the AVI capture plugin end to end. Each test gets a fresh Context that records the menu
 * items the plugins add, then clicks those items while a simulated camera delivers frames. Dialogs
 * the plugin opens are found by a WinForms timer that scans the open forms and fills them or sets
 * DialogResult through reflection. Recorded files are read back by a small RIFF walker, and their
 * header, stream header, frame chunks and index are compared with the frame counts the test saw.
 * Dispose removes the plugins, the device and the temporary program folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ImageSource;
using PluginInterface;
using Xunit;

namespace Tests
{
    /// <summary> The AVI plugin as the PluginManager loads it, over a simulated camera; prompts are answered through Mono's message box form. </summary>
    public class AviCaptureTests : IDisposable
    {
        /// <summary>
        /// First key segment of every item of the plugin; SetMenuEnabled records calls only for
        /// this tab, and the indexer searches only its items.
        /// </summary>
        const string Tab = "Avi Capture";

        /// <summary>
        /// One fake serves as button, label and list button, so every Add method can return it.
        /// </summary>
        class Item : IMenuButton, IMenuLabel, IMenuListButton
        {
            public readonly ComboBox List = new ComboBox();
            public string Text { get; set; }
            public Image Image { set { } }
            public bool Checked { get; set; }
            public bool AutoCheckOnClick { get; set; }
            public bool Enabled { get; set; } = true;
            public event EventHandler Click;
            /// <summary>
            /// With AutoCheckOnClick the XOR flips Checked before the Click handlers run; without
            /// it, Checked stays as it is.
            /// </summary>
            public void PerformClick()
            {
                Checked ^= AutoCheckOnClick;
                Click?.Invoke(this, EventArgs.Empty);
            }
            /// <summary>
            /// List members forward to a real ComboBox, so setting SelectedIndex or SelectedItem
            /// runs the plugin's SelectedIndexChanged handlers.
            /// </summary>
            public ComboBox.ObjectCollection Items => List.Items;
            public int SelectedIndex { get => List.SelectedIndex; set => List.SelectedIndex = value; }
            public object SelectedItem { get => List.SelectedItem; set => List.SelectedItem = value; }
            public event EventHandler SelectedIndexChanged { add => List.SelectedIndexChanged += value; remove => List.SelectedIndexChanged -= value; }
        }

        /// <summary> The program around the plugins: menus, device, and a live view fed by the device's frames. </summary>
        class Context : IPluginContext
        {
            public event EventHandler DeviceChange, DeviceChanged;
            public event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
            public event MouseEventHandler MouseMove, MouseDown, MouseUp;
            public event KeyEventHandler KeyDown, KeyUp;
            /// <summary>
            /// Keys are "tab/group/name"; adding the same key again replaces the earlier item.
            /// </summary>
            public readonly Dictionary<string, Item> Menu = new Dictionary<string, Item>();
            /// <summary>
            /// Stays null until the plugin calls SetMenuEnabled for the tab.
            /// </summary>
            public bool? TabEnabled;
            /// <summary>
            /// Counts delivered frames; tests read it before and after clicks to bound how many
            /// frames a recording may hold.
            /// </summary>
            public int Frames;
            /// <summary>
            /// _frame is the latest camera frame, returned by GetTransformedImage; _screen is the
            /// bitmap that overlays are drawn on, created once at the first frame's size.
            /// </summary>
            Bitmap _frame, _screen;
            public Form MainForm { get; } = new Form();
            public VideoCaptureDevice Device { get; private set; }
            public string ProgramPath { get; set; }
            /// <summary>
            /// The live view has no size and maps points one to one, so data and window coordinates
            /// are equal.
            /// </summary>
            public Size LiveViewSize => Size.Empty;
            public Bitmap GetTransformedImage() => _frame;
            public object GetExternalValue(string name) => null;
            public PointF DataPointFromWindowPoint(PointF p) => p;
            public PointF WindowPointFromDataPoint(PointF p) => p;
            public void SetMenuEnabled(string tab, bool enabled) { if (tab == Tab) TabEnabled = enabled; }
            Item Add(string tab, string group, string name) => Menu[tab + "/" + group + "/" + name] = new Item();
            public IMenuButton AddMenuButton(string tab, string group, string name) => Add(tab, group, name);
            public IMenuLabel AddMenuLabel(string tab, string group, string name) => Add(tab, group, name);
            public IMenuListButton AddMenuButtonList(string tab, string group, string name) => Add(tab, group, name);
            public IMenuContainer AddMenuContainer(string tab, string group, string name) => null;
            /// <summary>
            /// Finds the tab's first item whose key ends in "/name", in any group; First throws
            /// when none matches.
            /// </summary>
            public Item this[string name] => Menu.First(m => m.Key.StartsWith(Tab + "/") && m.Key.EndsWith("/" + name)).Value;

            public Context()
            {
                // Reading Handle forces the main form's window handle to be created now, on the
                // test thread.
                var handle = MainForm.Handle;
                // A new temporary folder per test, so saved codec settings and recordings stay
                // apart; Dispose deletes it.
                ProgramPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "avi-" + Guid.NewGuid())).FullName;
            }

            public void Open()
            {
                Device = new VideoCaptureDevice(VideoCaptureDevice.UniqueDeviceList.First(d => d.StartsWith("DFK")));
                Device.VideoFormat = "RGB32 (320x240)";
                // The new bitmap is stored before the old one is disposed; then the plugins draw
                // their overlays for this frame before it is counted.
                Device.ImageReady += (s, e) =>
                {
                    var old = _frame;
                    _frame = e.ImageDescriptor.CreateRGB32Bitmap();
                    old?.Dispose();
                    _screen = _screen ?? new Bitmap(_frame.Width, _frame.Height);
                    using (var renderer = new GDIRenderer(_screen))
                        LiveViewRenderOverlay?.Invoke(this, new RenderOverlayEventArgs(renderer));
                    Frames++;
                };
                // Raised before Start, so the plugins take the device, and enable their tab,
                // before frames arrive.
                DeviceChanged?.Invoke(this, EventArgs.Empty);
                Device.Start();
            }

            public void RaiseDeviceChange() => DeviceChange?.Invoke(this, EventArgs.Empty);
        }

        readonly Context _ctx = new Context();

        public AviCaptureTests()
        {
            // The plugins add their menu items during OnLoad, which the first test checks before
            // any device is open.
            PluginManager.Init("en");
            PluginManager.OnLoad(_ctx);
        }

        public void Dispose()
        {
            // Plugins go first while the device still exists; the folder goes last because the
            // recordings are in it.
            PluginManager.DestroyInstances();
            _ctx.Device?.Stop();
            _ctx.Device?.Dispose();
            _ctx.MainForm.Dispose();
            Directory.Delete(_ctx.ProgramPath, true);
        }

        /// <summary>
        /// Looks only at o's own type, so a private field declared on a base class is not found and
        /// GetValue then throws.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        /// <summary> Runs action while every 50 ms onForm sees the open forms, of any thread. </summary>
        static void WithForms(Action action, Action<Form> onForm)
        {
            // A Windows Forms timer ticks only while this thread pumps messages, so onForm runs
            // when action enters a modal loop or calls Application.DoEvents; ToArray lets onForm
            // close forms during the loop.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().ToArray()) onForm(f); };
                timer.Start();
                action();
            }
        }

        /// <summary> Runs action, answering each message box with answer; returns their texts. </summary>
        static List<string> Answer(DialogResult answer, Action action)
        {
            var texts = new List<string>();
            WithForms(action, f =>
            {
                // Skips other forms, forms owned by another thread and boxes already answered, so
                // each box is counted once.
                if (f.GetType().Name != "MessageBoxForm" || f.InvokeRequired || f.DialogResult != DialogResult.None) return;
                texts.Add(Field<string>(f, "msgbox_text"));
                // Setting DialogResult closes the modal box with that answer.
                f.DialogResult = answer;
            });
            return texts;
        }

        /// <summary> Picks file and codec in the recording settings dialog, then OK or Cancel. </summary>
        void Settings(string file, string codec, bool ok = true)
        {
            // The click shows the dialog modally, and the timer fills it while it is open; the
            // reflected field names must match the dialog's fields.
            WithForms(() => _ctx["RecordingSettings"].PerformClick(), f =>
            {
                if (!(f is PluginAviCapture.RecordingSettingsDialog) || !f.Visible || f.InvokeRequired) return;
                Field<TextBox>(f, "_txtVideoFileName").Text = file;
                Field<ComboBox>(f, "_cmbCodec").SelectedItem = codec;
                Field<Button>(f, ok ? "_cmdOk" : "_cmdCancel").PerformClick();
            });
        }

        string NewFile() => Path.Combine(_ctx.ProgramPath, Guid.NewGuid() + ".avi");

        /// <summary>
        /// The Stop item's Enabled flag serves as "recording running".
        /// </summary>
        bool Running => _ctx["Stop"].Enabled;

        void Record(int milliseconds)
        {
            _ctx["Start"].PerformClick();
            Assert.True(Running);
            Thread.Sleep(milliseconds);
            _ctx["Stop"].PerformClick();
        }

        class Avi
        {
            public int TotalFrames, Width, Height, Scale, Rate, Length, Quality, IndexEntries;
            public string Handler;
            public List<byte[]> Frames = new List<byte[]>();
        }

        /// <summary>
        /// Checks that the RIFF size equals the file length minus the 8 bytes of id and size, then
        /// walks the chunks. A LIST chunk is entered, not skipped: after its 4-byte type, continue
        /// leaves the position at its first sub-chunk. Other chunks resume after their data plus a
        /// pad byte when the size is odd, e.g. size 5 moves to start + 6.
        /// </summary>
        static Avi Parse(string file)
        {
            var avi = new Avi();
            var r = new BinaryReader(new MemoryStream(File.ReadAllBytes(file)));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(r.ReadBytes(4)));
            Assert.Equal(r.BaseStream.Length - 8, r.ReadInt32());
            r.ReadBytes(4);
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                int size = r.ReadInt32();
                long start = r.BaseStream.Position;
                if (id == "LIST") { r.ReadBytes(4); continue; }
                if (id == "avih")
                {
                    // Main header: the total frame count is at offset 16, width and height at 32
                    // and 36.
                    r.ReadBytes(16); avi.TotalFrames = r.ReadInt32();
                    r.ReadBytes(12); avi.Width = r.ReadInt32(); avi.Height = r.ReadInt32();
                }
                if (id == "strh")
                {
                    // Stream header: handler at 4, scale at 20, rate at 24, length at 32, quality
                    // at 40.
                    r.ReadBytes(4); avi.Handler = Encoding.ASCII.GetString(r.ReadBytes(4)); r.ReadBytes(12);
                    avi.Scale = r.ReadInt32(); avi.Rate = r.ReadInt32(); r.ReadInt32(); avi.Length = r.ReadInt32();
                    r.ReadInt32(); avi.Quality = r.ReadInt32();
                }
                // Frame chunks of stream 0, compressed or not; the bytes are kept for decoding.
                if (id == "00dc" || id == "00db") avi.Frames.Add(r.ReadBytes(size));
                // Index entries are 16 bytes each, e.g. size 480 gives 30 entries.
                if (id == "idx1") avi.IndexEntries = size / 16;
                r.BaseStream.Position = start + size + (size & 1);
            }
            return avi;
        }

        [Fact]
        public void TabIsAddedThroughTheContextAndEnabledOnceADeviceRuns()
        {
            Assert.Equal("Start", _ctx["Start"].Text);
            foreach (var key in new[] { "Control/Start", "Control/Pause", "Control/Stop", "Codec/Properties", "Codec/Filename", "Codec/Codec", "Dialog/RecordingSettings", "Info/lblFilename" })
                Assert.Contains(Tab + "/" + key, _ctx.Menu.Keys);
            Assert.False(_ctx.TabEnabled);
            _ctx.Open();
            Assert.True(_ctx.TabEnabled);
        }

        [Fact]
        public void RecordsLiveVideoWithPauseAndOverlaysIntoAPlayableFile()
        {
            var script = Path.Combine(_ctx.ProgramPath, "square.lua");
            // The drawing plugin's script paints red; the pixel check below expects it in every
            // recorded frame.
            File.WriteAllText(script, "SetColor(255, 0, 0) DrawFilledRectangle(8, 8, 16, 16)");
            PluginManager.EnabledPlugins.OfType<PluginDrawing.PluginDrawing>().Single().LoadScript(script);
            _ctx.Open();
            var file = NewFile();
            Settings(file, "Motion JPEG");

            _ctx["Start"].PerformClick();
            // f0 to f3 are the frame counts at each click, bounding the frames seen while
            // recording ran unpaused.
            int f0 = _ctx.Frames;
            Thread.Sleep(1500);
            _ctx["Pause"].PerformClick();
            int f1 = _ctx.Frames;
            Thread.Sleep(1000);
            _ctx["Pause"].PerformClick();
            int f2 = _ctx.Frames;
            Thread.Sleep(1500);
            _ctx["Stop"].PerformClick();
            int f3 = _ctx.Frames;

            var avi = Parse(file);
            var size = _ctx.Device.VideoFormatCurrent;
            Assert.Equal((size.Width, size.Height), (avi.Width, avi.Height));
            // The frame rate string must equal rate / scale printed invariantly, e.g. rate 15000
            // and scale 1000 give "15".
            Assert.Equal(_ctx.Device.Framerate, (avi.Rate / (double)avi.Scale).ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("MJPG", avi.Handler);
            // The pause must span at least 3 frames, or the bound below could not show that paused
            // frames were left out.
            Assert.True(f2 - f1 >= 3, $"paused over {f2 - f1} frames");
            // E.g. 40 frames before the pause and 40 after allow 40 to 81 recorded frames.
            Assert.InRange(avi.Frames.Count, (f1 - f0 + f3 - f2) / 2, f1 - f0 + f3 - f2 + 1);
            // The header, the stream length and the index must all count the frame chunks found.
            Assert.Equal(new[] { avi.Frames.Count, avi.Frames.Count, avi.Frames.Count }, new[] { avi.TotalFrames, avi.Length, avi.IndexEntries });
            foreach (var frame in avi.Frames)
                using (var bmp = new Bitmap(new MemoryStream(frame)))
                {
                    Assert.Equal(size, bmp.Size);
                    var c = bmp.GetPixel(16, 16);
                    Assert.True(c.R > 200 && c.G < 60 && c.B < 60, c.ToString());
                }
        }

        [Fact]
        public void StoppingWhilePausedDoesNotLeaveTheNextRecordingPaused()
        {
            _ctx.Open();
            Settings(NewFile(), "Motion JPEG");
            _ctx["Start"].PerformClick();
            // Stop comes while Pause is still checked; the next recording must get frames and show
            // Pause unchecked.
            _ctx["Pause"].PerformClick();
            _ctx["Stop"].PerformClick();
            var file = NewFile();
            Settings(file, "Motion JPEG");
            Record(500);
            Assert.True(Parse(file).TotalFrames > 0);
            Assert.False(_ctx["Pause"].Checked);
        }

        [Fact]
        public void StartingOntoAnExistingFileAsksAndKeepsItOnNo()
        {
            _ctx.Open();
            var file = NewFile();
            File.WriteAllText(file, "keep");
            Settings(file, "Motion JPEG");
            // Answering No must neither start recording nor touch the file.
            var asked = Answer(DialogResult.No, () => _ctx["Start"].PerformClick());
            Assert.Equal(new[] { $"The file {file} already exits.\nDo you want to overwrite it?" }, asked);
            Assert.False(Running);
            Assert.Equal("keep", File.ReadAllText(file));
        }

        [Fact]
        public void ChangingTheVideoFormatWhileRecordingAsks_NoKeepsRecording_YesStops()
        {
            _ctx.Open();
            Settings(NewFile(), "Motion JPEG");
            _ctx["Start"].PerformClick();
            string format = _ctx.Device.VideoFormat, other = _ctx.Device.VideoFormats.First(v => v != format);

            // No keeps the old format and the recording; Yes below applies the new format and
            // stops.
            var asked = Answer(DialogResult.No, () => _ctx.Device.VideoFormat = other);
            Assert.Contains("might corrumpt", asked.Single());
            Assert.Equal(format, _ctx.Device.VideoFormat);
            Assert.True(Running);

            Answer(DialogResult.Yes, () => _ctx.Device.VideoFormat = other);
            Assert.Equal(other, _ctx.Device.VideoFormat);
            Assert.False(Running);
        }

        [Fact]
        public void DeviceChangeAndDeviceLossStopTheRecording()
        {
            _ctx.Open();
            var file = NewFile();
            Settings(file, "Motion JPEG");
            _ctx["Start"].PerformClick();
            Thread.Sleep(300);
            // The device change shows one OK box and stops; the 300 ms before give the file
            // frames.
            Assert.Equal(new[] { "Capture is running." }, Answer(DialogResult.OK, _ctx.RaiseDeviceChange));
            Assert.False(Running);
            Assert.True(Parse(file).TotalFrames > 0);

            // The first recording's file exists, so Start is answered Yes.
            Answer(DialogResult.Yes, () => _ctx["Start"].PerformClick());
            Assert.True(Running);
            // Losing the device stops the recording and disables the tab.
            _ctx.Device.OnDeviceLost(new DeviceLostEventArgs(null));
            Assert.False(Running);
            Assert.False(_ctx.TabEnabled);
        }

        [Fact]
        public void CodecSettingsAreSavedToAndLoadedFromTheProgramFolder()
        {
            var saved = Path.Combine(_ctx.ProgramPath, "Motion JPEG.dat");
            WithForms(() =>
            {
                _ctx["Properties"].PerformClick();
                // Polls up to 200 times 25 ms, pumping messages so the timer runs, until the
                // settings file exists and is not empty.
                for (int i = 0; i < 200 && !(File.Exists(saved) && new FileInfo(saved).Length > 0); i++, Thread.Sleep(25))
                    Application.DoEvents();
            }, f =>
            {
                if (f.GetType().Namespace == "AviWriter" && f.Visible)
                    f.Invoke((MethodInvoker)(() =>
                    {
                        f.Controls.OfType<NumericUpDown>().Single().Value = 40;
                        f.DialogResult = DialogResult.OK;
                    }));
            });

            // A new session in the same program folder records with the saved quality.
            PluginManager.DestroyInstances();
            PluginManager.OnLoad(_ctx);
            _ctx.Open();
            var file = NewFile();
            Settings(file, "Motion JPEG");
            Record(300);
            // The stream header holds the saved quality times 100: 40 gives 4000.
            Assert.Equal(40 * 100, Parse(file).Quality);
        }

        [Fact]
        public void SettingsDialogChoicesTakeEffectOnOkOnly()
        {
            var file = NewFile();
            // OK applies the choice: both labels change, and Properties is disabled for this
            // codec.
            Settings(file, "Uncompressed RGB24");
            Assert.Equal("Filename\n" + file, _ctx["lblFilename"].Text);
            Assert.Equal("Codec:\nUncompressed RGB24", _ctx["lblCodecName"].Text);
            Assert.False(_ctx["Properties"].Enabled);

            // Cancel must leave the labels of the previous choice.
            Settings(NewFile(), "Motion JPEG", ok: false);
            Assert.Equal("Filename\n" + file, _ctx["lblFilename"].Text);
            Assert.Equal("Codec:\nUncompressed RGB24", _ctx["lblCodecName"].Text);
        }
    }
}
