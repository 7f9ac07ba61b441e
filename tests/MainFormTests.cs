using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRARERIX.Ui;
using DevComponents.DotNetBar;
using ICCapture.Net;
using PluginInterface;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The "ICCapture" tests run alone, after the others: they share the filter pipeline's view,
    /// and the lost-device test points the camera stand-in at its own file (BRARERIX_CAMERAS), as
    /// the image source tests do.
    /// </summary>
    [CollectionDefinition("ICCapture", DisableParallelization = true)]
    public class ICCaptureCollection
    {
    }

    /// <summary>
    /// Posts to the window's thread. Mono's WindowsFormsSynchronizationContext posts to the
    /// first thread that made one, which in a test run is an earlier program's, long ended.
    /// </summary>
    sealed class FormContext : SynchronizationContext
    {
        readonly Control _form;

        FormContext(Control form)
        {
            _form = form;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _form.BeginInvoke(d, state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            _form.Invoke(d, state);
        }

        /// <summary> Runs the program's window on this thread with the window's context. </summary>
        public static void Run(Form form)
        {
            // Mono's Control constructor puts its own context back whenever a control (a
            // dialog, say) is made, so the window's would be lost again; it stays while the program runs.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            form.Load += (s, e) => SetSynchronizationContext(new FormContext(form));
            try { Application.Run(form); }
            finally { WindowsFormsSynchronizationContext.AutoInstall = true; }
        }
    }

    /// <summary> The program, started as Program.Main starts it, with a fresh or kept settings folder
    /// (the program tests share it). </summary>
    class RunningProgram : IDisposable
    {
        readonly Thread _thread;

        /// <param name="keepSettings"> Whether the last run's settings folder is used, else it is emptied. </param>
        /// <param name="device"> The device to choose in the device selection a fresh start shows, or null to cancel it. </param>
        public RunningProgram(bool keepSettings = false, string device = null)
        {
            if (!keepSettings)
            {
                foreach (var file in Directory.GetFiles(new MainViewModel().ProgramPath, "*.xml"))
                    File.Delete(file);
            }
            // Each program loads the plugins again, as a new process does.
            typeof(PluginManager).GetProperty("Initialized").GetSetMethod(true).Invoke(null, new object[] { false });
            var shown = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                Model = new MainViewModel();
                Form = new MainForm();
                Form.Controller = new MainViewController(Form, Model);
                Form.Shown += (s, e) => shown.Set();
                FormContext.Run(Form);
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Assert.True(shown.Wait(30000));
            if (!keepSettings)
            {
                Assert.True(ImageSourceTests.WaitFor(() => Window("Select device") != null));
                if (device != null)
                    Ui(() => Window("Select device").Controls.OfType<ListBox>().Single().SelectedItem = device);
                Answer("Select device", device == null ? DialogResult.Cancel : DialogResult.OK);
            }
            if (device != null)
                Assert.True(ImageSourceTests.WaitFor(() => Model.Device != null && Model.Device.UniqueName == device));
        }

        public MainViewModel Model { get; private set; }
        public MainForm Form { get; private set; }

        public T Ui<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        /// <summary> The control of the ribbon item (or of an open window), found by its name without spaces and case. </summary>
        public Control Item(string name)
        {
            return Ui(() => Forms.SelectMany(All).FirstOrDefault(c => Key(c.Name) == Key(name)));
        }

        /// <summary> Picks an entry in a list button as the user does. </summary>
        public void Choose(string list, string entry)
        {
            Ui(() => { Item(list).Controls.OfType<ComboBox>().Single().SelectedItem = entry; });
        }

        public void Click(string button)
        {
            Click(Item(button));
        }

        public void Click(Control control)
        {
            Ui(() => Call(control, "OnClick", EventArgs.Empty));
        }

        /// <summary> Runs a user action on the UI thread and returns when it is done or has opened a
        /// modal window (whose message loop runs the second call). </summary>
        public void Ui(Action action)
        {
            Interlocked.Increment(ref _actions);
            Form.BeginInvoke((Action)(() =>
            {
                try { action(); }
                finally { Interlocked.Decrement(ref _actions); }
            }));
            Form.Invoke((Action)(() => { }));
        }

        /// <summary> The user actions not yet done (waiting for a modal window). </summary>
        int _actions;

        /// <summary> The open window other than the main window whose caption is the given one. </summary>
        public Form Window(string caption)
        {
            return Ui(() => Forms.FirstOrDefault(f => !(f is MainForm) && !f.IsDisposed && f.Visible && f.Text == caption));
        }

        /// <summary> The open forms of this program's UI thread (under Mono, the windows of an
        /// earlier program stay open after its thread has ended). </summary>
        static System.Collections.Generic.IEnumerable<Form> Forms
        {
            get { return Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired); }
        }

        /// <summary> Answers a message box (or other dialog) with the caption. </summary>
        public void Answer(string caption, DialogResult result)
        {
            Assert.True(ImageSourceTests.WaitFor(() => Window(caption) != null));
            Ui(() => Window(caption).DialogResult = result);
            Assert.True(ImageSourceTests.WaitFor(() => Window(caption) == null));
        }

        /// <summary> Opens the device from the ribbon's device list and waits for its first frame. </summary>
        public void Open(string device)
        {
            Choose("Device", device);
            Assert.True(ImageSourceTests.WaitFor(() => Model.Device != null && Model.Device.UniqueName == device && HasFrame));
        }

        public bool HasFrame
        {
            get
            {
                bool frame = false;
                Ui(() => ((LiveViewControl)Form.LiveView).UseFrame(f => frame = f != null));
                return frame && ((LiveViewControl)Form.LiveView).Message == null;
            }
        }

        /// <summary> Closes the window as the user does; again if a modal window that just closed
        /// still kept the window from closing. </summary>
        public virtual void Dispose()
        {
            Assert.True(ImageSourceTests.WaitFor(() => _actions == 0));
            for (int i = 0; i < 30 && !Form.IsDisposed; i++)
            {
                Form.BeginInvoke((Action)Form.Close);
                if (_thread.Join(1000))
                    break;
            }
            Assert.True(_thread.Join(30000));
        }

        /// <summary> Calls the target's protected method of the argument's type, as an event would. </summary>
        public static void Call(object target, string method, object argument)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { argument.GetType() }, null).Invoke(target, new[] { argument });
        }

        public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        static string Key(string name)
        {
            return name.Replace(" ", string.Empty).ToLowerInvariant();
        }
    }

    /// <summary>
    /// The main window as a user runs it: each test starts the program as Program.Main does (on
    /// its own UI thread) and works it through its controls.
    /// </summary>
    [Collection("ICCapture")]
    public class MainFormTests
    {
        const string Color = "DFK Simulated Color (41000101)";
        const string Mono = "DMK Simulated Mono (42000202)";

        [Fact]
        public void StartOpensTheTabsAndPluginsAndOffersTheDevices()
        {
            // A fresh start offers the devices (RunningProgram waits for the selection and cancels it).
            using (var program = new RunningProgram())
            {
                var tabs = program.Ui(() => program.Form.Ribbon.TabPages.OfType<RibbonTabItem>().Select(t => t.Name).ToList());
                Assert.Contains("ribbonTabDevice", tabs);
                Assert.Contains("ribbonTabCapture", tabs);
                Assert.Contains("ribbonTabFilter", tabs);
                Assert.True(PluginManager.Initialized);
                Assert.Contains(Localization.String_NoDevice, ((LiveViewControl)program.Form.LiveView).Message);
                Assert.True(Directory.Exists(program.Model.ProgramPath));
            }
        }

        [Fact]
        public void ChoosingACameraShowsItsLiveVideo()
        {
            using (var program = new RunningProgram(device: Color))
            {
                Assert.True(ImageSourceTests.WaitFor(() => program.HasFrame));
                Assert.Equal(Color, program.Model.Device.UniqueName);
            }
        }

        [Fact]
        public void SwitchingDevicesSavesTheOldDevicesState()
        {
            using (var program = new RunningProgram())
            {
                program.Open(Color);
                var state = Path.Combine(program.Model.ProgramPath, program.Model.Device + "_" + program.Model.Device.SerialNumber + ".xml");
                program.Open(Mono);
                Assert.True(File.Exists(state));
            }
        }

        [Fact]
        public void DeviceSettingsChangeTheRunningDevice()
        {
            using (var program = new RunningProgram())
            {
                program.Open(Mono);
                program.Choose("Framerate", "15");
                Assert.True(ImageSourceTests.WaitFor(() => float.Parse(program.Model.Device.Framerate) == 15));
                program.Choose("VideoFormat", "640x480");
                Assert.True(ImageSourceTests.WaitFor(() => program.Model.Device.VideoFormat == "Y16 (640x480)" && program.HasFrame));
            }
        }

        [Fact]
        public void ARecordingWithoutAChosenFileGoesToVideo0InTheDocumentsFolder()
        {
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "video0.avi");
            File.Delete(file);
            try
            {
                using (var program = new RunningProgram(device: Color))
                {
                    Assert.True(ImageSourceTests.WaitFor(() => program.HasFrame));
                    program.Click("Start");
                    Thread.Sleep(500);
                    program.Click("Stop");
                }
                Assert.True(new FileInfo(file).Length > 0);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RotationAndFlipsShowInTheViewAndTheSnap()
        {
            using (var program = new RunningProgram())
            {
                program.Open(Mono);
                var view = (LiveViewControl)program.Form.LiveView;
                Func<System.Drawing.PointF> corner = () => program.Form.WindowPointFromDataPoint(new System.Drawing.PointF(0, 0));

                // Turned clockwise, the frame's top left corner is at the top right; mirrored, back at the left.
                program.Click("RotateRight");
                Assert.True(corner().X > view.Width / 2 && corner().Y < view.Height / 2);
                program.Click("FlipHorizontal");
                Assert.True(corner().X < view.Width / 2 && corner().Y < view.Height / 2);
                Assert.Equal(90, program.Model.ImageTransform.Angle);
                Assert.True(program.Model.ImageTransform.HFlip);
                using (var snap = FilterPipelineManager.SnapImageAsync().Result)
                    Assert.Equal(new System.Drawing.Size(768, 1024), snap.Size);
            }
        }

        [Fact]
        public void ClosingSavesTheSettingsAndTheNextStartReopensTheDevice()
        {
            string folder;
            using (var program = new RunningProgram())
            {
                program.Open(Mono);
                folder = program.Model.ProgramPath;
            }
            Assert.True(File.Exists(Path.Combine(folder, "config.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "sequence.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "DMK Simulated Mono_42000202.xml")));
            using (var program = new RunningProgram(keepSettings: true))
            {
                Assert.True(ImageSourceTests.WaitFor(() => program.HasFrame));
                Assert.Equal(Mono, program.Model.Device.UniqueName);
            }
        }

        [Fact]
        public void ALostDeviceIsReportedAndDisablesTheTabs()
        {
            using (var cameras = new TestCameras())
            using (var program = new RunningProgram())
            {
                var lost = TestCameras.Lost + " (43000303)";
                program.Open(lost);
                cameras.Remove(TestCameras.Lost);
                program.Answer(MainViewModel.ApplicationName, DialogResult.OK);
                Assert.True(ImageSourceTests.WaitFor(() => !program.Item("ribbonTabCapture").Enabled));
                Assert.True(ImageSourceTests.WaitFor(() => (((LiveViewControl)program.Form.LiveView).Message ?? "").StartsWith(Localization.String_DeviceLost)));

                // A frame still on its way when the camera went: the next camera's format switch goes on.
                using (var bmp = new System.Drawing.Bitmap(2, 2))
                using (var frame = new BRARERIX.Image.ImageDescriptor(bmp))
                    program.Ui(() => program.Model.Device.OnImageReady(new ImageSource.ImageReadyEventArgs(frame)));
                program.Open(Color);
                program.Choose("VideoFormat", "640x480");
                Assert.True(ImageSourceTests.WaitFor(() => program.Model.Device.VideoFormat.EndsWith("(640x480)") && program.HasFrame));
            }
        }

        [Fact]
        public void AnUnsupportedPropertyAnsweredYesFallsBackToTheLastOfFewerThanFiveFormats()
        {
            using (var cameras = new TestCameras())
            {
                // Subclass 33879 is a Sony 13 MP camera, whose formats wider than 2000 pixels bar other properties.
                var doc = System.Xml.Linq.XDocument.Load(cameras.Path);
                doc.Root.Add(System.Xml.Linq.XElement.Parse("<camera name='DFK Wide Simulated' serial='45000001'>" +
                    "<driver subclass='33879' colorenhance='-2' devicetype='Color' /><format fourcc='RGB32' width='2048' height='16' />" +
                    "<format fourcc='RGB32' width='320' height='240' /><framerates>15</framerates><item id='VCDID_Brightness' name='Brightness' category='Image'>" +
                    "<element id='VCDElement_Value' name='Value'><Range min='0' max='10' default='0' /></element></item></camera>"));
                doc.Save(cameras.Path);
                Assert.True(ImageSourceTests.WaitFor(() => ImageSource.VideoCaptureDevice.Devices.Contains("DFK Wide Simulated")));
                using (var program = new RunningProgram())
                {
                    program.Open("DFK Wide Simulated (45000001)");
                    program.Choose("VideoFormat", "2048x16");
                    Assert.True(ImageSourceTests.WaitFor(() => program.Model.Device.VideoFormat == "RGB32 (2048x16)" && program.HasFrame));
                    var brightness = program.Model.Device.FindInterface<ImageSource.RangeInterface>(ImageSource.PropertyID.Brightness, ImageSource.PropertyElementID.Value);
                    var change = System.Threading.Tasks.Task.Run(() => brightness.Value = 5);
                    program.Answer(Localization.String_Error, DialogResult.Yes);
                    change.Wait();
                    Assert.True(ImageSourceTests.WaitFor(() => program.Model.Device.VideoFormat == "RGB32 (320x240)" && program.HasFrame));
                }
            }
        }

        [Fact]
        public void HelpSaysWhenThereIsNoHelpFile()
        {
            using (var program = new RunningProgram())
            {
                program.Click("Help");
                program.Answer(MainViewModel.ApplicationName, DialogResult.OK);
            }
        }

        [Fact]
        public void ChoosingALanguageAsksToRestart()
        {
            using (var program = new RunningProgram())
            {
                var language = program.Model.SelectedLanguage;
                program.Choose("Language", System.Globalization.CultureInfo.GetCultureInfo("de-DE").NativeName);
                program.Answer(MainViewModel.ApplicationName, DialogResult.No);
                Assert.Equal(language, program.Model.SelectedLanguage);
            }
        }
    }
}
