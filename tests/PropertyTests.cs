using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BRARERIX.Ui;
using BRARERIX.Ui.Controls;
using ICCapture.Net;
using ICCapture.Net.Filter;
using ImageSource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The device properties as a user meets them: the property dialog, the Device and Filter
    /// tabs' property pages, auto focus at a point, the CRA calibration and the saved device state.
    /// Each test starts the program on its own UI thread, as MainFormTests does.
    /// </summary>
    [Collection("ICCapture")]
    public class PropertyTests
    {
        const string Color = "DFK Simulated Color (41000101)";
        const string Cra = "DFK 73AUC04 Simulated (73000404)";

        /// <summary> The program with a fresh settings folder, running the given device. </summary>
        sealed class Program : IDisposable
        {
            readonly Thread _thread;

            public Program(string device, bool keepSettings = false)
            {
                Model = new MainViewModel();
                if (!keepSettings)
                {
                    foreach (var file in Directory.GetFiles(Model.ProgramPath, "*.xml"))
                        File.Delete(file);
                }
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
                    Ui(() => Window("Select device").Controls.OfType<ListBox>().Single().SelectedItem = device);
                    Ui(() => Window("Select device").DialogResult = DialogResult.OK);
                }
                Assert.True(ImageSourceTests.WaitFor(() => Model.Device != null && Model.Device.UniqueName == device));
            }

            public MainViewModel Model { get; private set; }
            public MainForm Form { get; private set; }

            public T Ui<T>(Func<T> func)
            {
                return (T)Form.Invoke(func);
            }

            public void Ui(Action action)
            {
                Form.BeginInvoke(action);
                Form.Invoke((Action)(() => { }));
            }

            public Form Window(string caption)
            {
                return Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm) && !f.IsDisposed && f.Visible && f.Text == caption));
            }

            /// <summary> A control of the main window (or its open windows) by name. </summary>
            public Control Item(string name)
            {
                return Ui(() => Application.OpenForms.Cast<Form>().SelectMany(All).FirstOrDefault(c => c.Name == name));
            }

            public void Click(Control c)
            {
                Ui(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty }));
            }

            public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
            {
                return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
            }

            public void Dispose()
            {
                for (int i = 0; i < 30 && !Form.IsDisposed; i++)
                {
                    Form.BeginInvoke((Action)Form.Close);
                    if (_thread.Join(1000))
                        break;
                }
                Assert.True(_thread.Join(30000));
            }
        }

        static T Itf<T>(Program program, PropertyID id, PropertyElementID element) where T : PropertyInterface
        {
            return program.Model.Device.FindInterface<T>(id, element);
        }

        [Fact]
        public void TheDialogShowsTheValuesSearchesAndSetsTheDefaults()
        {
            using (var program = new Program(Color))
            {
                var gain = Itf<RangeInterface>(program, PropertyID.Gain, PropertyElementID.Value);
                gain.Value = 120;
                program.Click(program.Item("DeviceProperties"));
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Properties") != null));
                var dialog = (PropertyDialog)program.Window("Properties");
                var tabs = program.Ui(() => dialog.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(t => t.Text).ToList());
                Assert.Contains("Exposure", tabs);
                Assert.Contains("Lens Correction", tabs);

                var row = dialog.AllElements.Single(r => r.Interface == gain);
                Assert.Equal(120, program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value));
                var auto = dialog.AllElements.Single(r => r.Interface.Element.Property.ID == PropertyID.Exposure && r.Interface is SwitchInterface);
                program.Ui(() => auto.Controls.OfType<CheckBox>().Single().Checked = true);
                Assert.True(Itf<SwitchInterface>(program, PropertyID.Exposure, PropertyElementID.Auto).Switch);
                Assert.Contains(dialog.AllElements, r => r.Controls.OfType<ComboBox>().Any());
                Assert.Contains(dialog.AllElements, r => r.Controls.OfType<Button>().Any());

                program.Ui(() => dialog.Controls.OfType<TextBox>().Single().Text = "white");
                program.Ui(() => dialog.Controls.OfType<TabControl>().Single().SelectedIndex = tabs.IndexOf("Color"));
                Assert.True(program.Ui(() => dialog.AllElements.Where(r => r.Visible).All(r => r.Page.ToLower().Contains("white") || r.Text.ToLower().Contains("white"))));
                Assert.Contains(dialog.AllElements, r => r.Visible);

                program.Click(program.Ui(() => Program.All(dialog).OfType<Button>().Single(b => b.Text == "Default")));
                Assert.Equal(0, gain.Value);
                Assert.Equal(0, program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value));
            }
        }

        [Fact]
        public void TheTabsPropertyButtonsOpenPagesThatFollowTheDevice()
        {
            using (var program = new Program(Color))
            {
                Assert.True(ImageSourceTests.WaitFor(() => program.Item("Exposure") != null && program.Item("CRACorrection") != null));
                var filterTab = program.Item(MainViewController.MenuIDs.Tab_Filter);
                Assert.True(program.Ui(() => Program.All(filterTab).Any(c => c.Name == "CRACorrection")));

                program.Click(program.Item("Exposure"));
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Exposure") != null));
                var page = program.Window("Exposure");
                var gain = Itf<RangeInterface>(program, PropertyID.Gain, PropertyElementID.Value);
                var row = program.Ui(() => Program.All(page).OfType<PropertyElementRow>().Single(r => r.Interface == gain));
                program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value = 200);
                Assert.Equal(200, gain.Value);
                gain.Value = 50;
                Assert.True(ImageSourceTests.WaitFor(() => program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value) == 50));
            }
        }

        [Fact]
        public void AutoFocusAtAPointSetsTheRoiAndPushesOnePush()
        {
            using (var program = new Program(Color))
            {
                var focus = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.Value);
                focus.Value = 100;
                Assert.True(ImageSourceTests.WaitFor(() => program.Item("Auto Focus") != null));
                program.Click(program.Item("Auto Focus"));
                var view = program.Form.LiveView;
                var centre = program.Ui(() => program.Form.WindowPointFromDataPoint(new System.Drawing.PointF(640, 480)));
                program.Ui(() => typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(view, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int)centre.X, (int)centre.Y, 0) }));
                var left = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiLeft).Value;
                var right = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiRight).Value;
                var bottom = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiBottom).Value;
                Assert.InRange(left, 600, 616);
                Assert.InRange(right, 664, 680);
                Assert.InRange(bottom, 504, 520);
                Assert.True(ImageSourceTests.WaitFor(() => { focus.Update(); return focus.Value == 500; }));
                Assert.True(ImageSourceTests.WaitFor(() => !Itf<SwitchInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiEnable).Switch));
            }
        }

        [Fact]
        public void TheWdrButtonTogglesWdrAndTheMonoCamerasSixteenBitSwitchChoosesY800()
        {
            using (var program = new Program("DMK Simulated Mono (42000202)"))
            {
                Assert.True(ImageSourceTests.WaitFor(() => program.Item("WDR") != null && program.Model.Device.VideoFormat.StartsWith("Y16")));
                program.Click(program.Item("WDR"));
                Assert.True(AutoWDR.WDREnabled && program.Model.WdrEnabled);
                program.Click(program.Item("WDR"));
                Assert.False(AutoWDR.WDREnabled);

                program.Ui(() => Itf<SwitchInterface>(program, PropertyID.ToneMapping, PropertyElementID.ToneMapping16Bit).Switch = false);
                Assert.True(ImageSourceTests.WaitFor(() => program.Model.Device.VideoFormat.StartsWith("Y800")));
            }
        }

        [Fact]
        public void ANewCraCameraAsksForTheCalibrationAndKeepsItsChangedStateForTheNextOpen()
        {
            using (var program = new Program(Cra))
            {
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("CRA Calibration") != null));
                var correction = Itf<SwitchInterface>(program, PropertyID.CRACorrection, PropertyElementID.Value);
                bool pushed = false;
                program.Model.Device.PropertyChanged += (s, e) => pushed |= e.ElementID == PropertyElementID.CRACalibration;
                Assert.False(correction.Switch);
                program.Ui(() => program.Window("CRA Calibration").DialogResult = DialogResult.OK);
                Assert.True(ImageSourceTests.WaitFor(() => correction.Switch));
                Assert.True(pushed);
                Itf<RangeInterface>(program, PropertyID.Sharpness, PropertyElementID.Value).Value = 9;
            }
            using (var program = new Program(Cra, keepSettings: true))
            {
                Assert.Equal(9, Itf<RangeInterface>(program, PropertyID.Sharpness, PropertyElementID.Value).Value);
                Assert.True(Itf<SwitchInterface>(program, PropertyID.CRACorrection, PropertyElementID.Value).Switch);
                Thread.Sleep(500);
                Assert.Null(program.Window("CRA Calibration"));
            }
        }
    }
}
