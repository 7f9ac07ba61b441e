/*
 * Drives the running program's property UI against simulated cameras and checks each change from
 * both sides: a control edited on the UI thread must reach the device interface, and a value
 * written to the interface must show in the control. Interfaces are looked up by property and
 * element through Itf, and windows and items by caption or name through RunningProgram. Control
 * reads and writes mostly go through program.Ui. ImageSourceTests.WaitFor polls wherever a result
 * may come later. Image effects are measured as the mean red of a snapped frame, and the last test
 * starts the program twice to check that device state survives a restart.
 */
using System;
using System.Linq;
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
    /// Each test starts the program on its own UI thread (RunningProgram).
    /// </summary>
    [Collection("ICCapture")]
    public class PropertyTests
    {
        const string Color = "DFK Simulated Color (41000101)";
        /// <summary>
        /// Simulated camera names passed to RunningProgram; the Cra camera is the one that must ask
        /// for the CRA calibration on a fresh start, as the last test shows.
        /// </summary>
        const string Cra = "DFK 73AUC04 Simulated (73000404)";

        /// <summary>
        /// Returns the current device's interface of type T for one property element; tests mostly
        /// read and write these interfaces directly from the test thread.
        /// </summary>
        static T Itf<T>(RunningProgram program, PropertyID id, PropertyElementID element) where T : PropertyInterface
        {
            return program.Model.Device.FindInterface<T>(id, element);
        }

        [Fact]
        public void TheDialogShowsTheValuesSearchesAndSetsTheDefaults()
        {
            using (var program = new RunningProgram(device: Color))
            {
                var gain = Itf<RangeInterface>(program, PropertyID.Gain, PropertyElementID.Value);
                // Written before the dialog exists, so the row checked below must show a value set
                // before it was built.
                gain.Value = 120;
                program.Click("DeviceProperties");
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Properties") != null));
                var dialog = (PropertyDialog)program.Window("Properties");
                // Tab captions are read on the UI thread; the list is kept to select the Color tab
                // by index later.
                var tabs = program.Ui(() => dialog.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(t => t.Text).ToList());
                Assert.Contains("Exposure", tabs);
                Assert.Contains("Lens Correction", tabs);

                var row = dialog.AllElements.Single(r => r.Interface == gain);
                Assert.Equal(120, program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value));
                // Single asserts that exactly one Exposure row uses a SwitchInterface, the auto
                // switch that the next lines tick and read back from the device.
                var auto = dialog.AllElements.Single(r => r.Interface.Element.Property.ID == PropertyID.Exposure && r.Interface is SwitchInterface);
                program.Ui(() => auto.Controls.OfType<CheckBox>().Single().Checked = true);
                Assert.True(Itf<SwitchInterface>(program, PropertyID.Exposure, PropertyElementID.Auto).Switch);
                Assert.Contains(dialog.AllElements, r => r.Controls.OfType<ComboBox>().Any());
                Assert.Contains(dialog.AllElements, r => r.Controls.OfType<Button>().Any());

                // The search box is the dialog's only direct TextBox child; after typing "white"
                // and opening the Color tab, every visible row must contain it in its page or
                // caption, ignoring case.
                program.Ui(() => dialog.Controls.OfType<TextBox>().Single().Text = "white");
                program.Ui(() => dialog.Controls.OfType<TabControl>().Single().SelectedIndex = tabs.IndexOf("Color"));
                Assert.True(program.Ui(() => dialog.AllElements.Where(r => r.Visible).All(r => r.Page.ToLower().Contains("white") || r.Text.ToLower().Contains("white"))));
                // All is true over no rows at all, so at least one row must still be visible for
                // the search check to mean anything.
                Assert.Contains(dialog.AllElements, r => r.Visible);

                // Default is found anywhere in the dialog's control tree through
                // RunningProgram.All; afterwards gain must read 0 both on the interface and on the
                // row's track bar.
                program.Click(program.Ui(() => RunningProgram.All(dialog).OfType<Button>().Single(b => b.Text == "Default")));
                Assert.Equal(0, gain.Value);
                Assert.Equal(0, program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value));
            }
        }

        [Fact]
        public void ADialogEditWritesOneValueAndKeepsTheFormatRateAndBinning()
        {
            using (var program = new RunningProgram(device: Color))
            {
                // The rate is chosen before the format, and the wait checks both, so the
                // comparisons below start from 320x240 at 15.
                program.Choose("Framerate", "15");
                program.Choose("VideoFormat", "320x240");
                Assert.True(ImageSourceTests.WaitFor(() => program.Model.Device.VideoFormat.EndsWith("(320x240)") && float.Parse(program.Model.Device.Framerate) == 15));
                // Format and binning are saved before the edit; the edit must leave them, and the
                // rate, unchanged.
                var format = program.Model.Device.VideoFormat;
                var binning = program.Model.Device.BinningSkipping;
                program.Click("DeviceProperties");
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Properties") != null));
                var dialog = (PropertyDialog)program.Window("Properties");

                // The exposure's range row; its absolute value row shows the same value.
                var range = Itf<RangeInterface>(program, PropertyID.Exposure, PropertyElementID.Value);
                var abs = Itf<AbsoluteValueInterface>(program, PropertyID.Exposure, PropertyElementID.Value);
                var absRow = dialog.AllElements.Single(r => r.Interface == abs);
                // Writing 1000 to the range row's up-down is the only edit. The exposure's
                // absolute interface must then read about 0.1 (0.09 to 0.11), and its row must
                // show exactly that value converted to decimal.
                program.Ui(() => dialog.AllElements.Single(r => r.Interface == range).Controls.OfType<NumericUpDown>().Single().Value = 1000);
                Assert.Equal(1000, range.Value);
                Assert.Equal(format, program.Model.Device.VideoFormat);
                Assert.Equal(15, float.Parse(program.Model.Device.Framerate));
                Assert.Equal(binning, program.Model.Device.BinningSkipping);
                Assert.InRange(abs.Value, 0.09, 0.11);
                Assert.Equal((decimal)abs.Value, program.Ui(() => absRow.Controls.OfType<NumericUpDown>().Single().Value));
                Thread.Sleep(300);
                // A snap after a short pause must still be 320x240, so frames after the edit still
                // come in the chosen format.
                using (var snap = FilterPipelineManager.SnapImageAsync().Result)
                    Assert.Equal(new System.Drawing.Size(320, 240), snap.Size);
            }
        }

        /// <summary> The mean red of every 8th pixel in each direction. </summary>
        static double Mean(System.Drawing.Bitmap bmp)
        {
            double sum = 0;
            int n = 0;
            // Samples a grid with step 8 on both axes from 0, for example 40 × 30 = 1200 samples
            // on a 320x240 frame; n is counted in the inner loop's increment.
            for (int y = 0; y < bmp.Height; y += 8)
                for (int x = 0; x < bmp.Width; x += 8, n++)
                    sum += bmp.GetPixel(x, y).R;
            // A bitmap with no pixels gives 0/0, which is NaN.
            return sum / n;
        }

        [Fact]
        public void ToneMappingChangesTheLiveViewAndSnapsOfTheMonoCamerasSixteenBitFrames()
        {
            using (var program = new RunningProgram(device: "DMK Simulated Mono (42000202)"))
            {
                // Snaps a new frame on each call, so WaitFor below keeps measuring until the
                // change shows in the image.
                Func<double> snap = () =>
                {
                    using (var bmp = FilterPipelineManager.SnapImageAsync().Result)
                        return Mean(bmp);
                };
                // The Image item, a Y16 format and a received frame are all required before tone
                // mapping can be measured.
                Assert.True(ImageSourceTests.WaitFor(() => program.Item("Image") != null && program.Model.Device.VideoFormat.StartsWith("Y16") && program.HasFrame));
                program.Click("Image");
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Image") != null));
                var rows = program.Ui(() => RunningProgram.All(program.Window("Image")).OfType<PropertyElementRow>().ToList());
                var enable = rows.Single(r => r.Interface == Itf<SwitchInterface>(program, PropertyID.ToneMapping, PropertyElementID.Value));
                Assert.True(program.Ui(() => enable.Controls.OfType<CheckBox>().Single().Checked));
                // Tone mapping starts enabled, so on is the mean with it applied.
                double on = snap();

                program.Ui(() => enable.Controls.OfType<CheckBox>().Single().Checked = false);
                // Disabling must darken the mean red by more than 20; re-enabling must bring it
                // back within 10 of on, and intensity 4 in the dialog must raise it more than 20
                // above on.
                Assert.True(ImageSourceTests.WaitFor(() => snap() < on - 20));

                program.Ui(() => enable.Controls.OfType<CheckBox>().Single().Checked = true);
                Assert.True(ImageSourceTests.WaitFor(() => Math.Abs(snap() - on) < 10));
                program.Click("DeviceProperties");
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Properties") != null));
                var itf = Itf<AbsoluteValueInterface>(program, PropertyID.ToneMapping, PropertyElementID.ToneMappingIntensity);
                var intensity = ((PropertyDialog)program.Window("Properties")).AllElements.Single(r => r.Interface == itf);
                program.Ui(() => intensity.Controls.OfType<NumericUpDown>().Single().Value = 4);
                Assert.True(ImageSourceTests.WaitFor(() => snap() > on + 20));
            }
        }

        [Fact]
        public void TheTabsPropertyButtonsOpenPagesThatFollowTheDevice()
        {
            using (var program = new RunningProgram(device: Color))
            {
                // Both property buttons must exist, and CRACorrection must lie somewhere in the
                // Filter tab's control tree.
                Assert.True(ImageSourceTests.WaitFor(() => program.Item("Exposure") != null && program.Item("CRACorrection") != null));
                var filterTab = program.Item(MainViewController.MenuIDs.Tab_Filter);
                Assert.True(program.Ui(() => RunningProgram.All(filterTab).Any(c => c.Name == "CRACorrection")));

                program.Click("Exposure");
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Exposure") != null));
                var page = program.Window("Exposure");
                var gain = Itf<RangeInterface>(program, PropertyID.Gain, PropertyElementID.Value);
                var row = program.Ui(() => RunningProgram.All(page).OfType<PropertyElementRow>().Single(r => r.Interface == gain));
                // Moving the Exposure page's track bar on the UI thread must have written gain by
                // the time it returns, since the value is checked without waiting.
                program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value = 200);
                Assert.Equal(200, gain.Value);
                // The reverse direction: a write to the interface from the test thread must reach
                // the open page's track bar, polled because the page may update later.
                gain.Value = 50;
                Assert.True(ImageSourceTests.WaitFor(() => program.Ui(() => row.Controls.OfType<TrackBar>().Single().Value) == 50));
            }
        }

        [Fact]
        public void AutoFocusAtAPointSetsTheRoiAndPushesOnePush()
        {
            using (var program = new RunningProgram(device: Color))
            {
                var focus = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.Value);
                // Starting at 100 lets the wait below tell the one-push result of 500 from the
                // start value.
                focus.Value = 100;
                Assert.True(ImageSourceTests.WaitFor(() => program.Item("Auto Focus") != null));
                program.Click("Auto Focus");
                var view = program.Form.LiveView;
                // Data point 640,480 is mapped to window coordinates and clicked on the live view
                // after the Auto Focus button.
                var centre = program.Ui(() => program.Form.WindowPointFromDataPoint(new System.Drawing.PointF(640, 480)));
                program.Ui(() => RunningProgram.Call(view, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, (int)centre.X, (int)centre.Y, 0)));
                var left = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiLeft).Value;
                var right = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiRight).Value;
                var bottom = Itf<RangeInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiBottom).Value;
                // The ROI must lie around the clicked point: left about 608 and right about 672
                // give about 64 wide around x 640, and bottom about 512 is 32 below y 480, each
                // with 8 of slack for the int conversion of the click position.
                Assert.InRange(left, 600, 616);
                Assert.InRange(right, 664, 680);
                Assert.InRange(bottom, 504, 520);
                // Update is called on each poll before reading; the one-push run must end at 500,
                // and the ROI enable switch must end off.
                Assert.True(ImageSourceTests.WaitFor(() => { focus.Update(); return focus.Value == 500; }));
                Assert.True(ImageSourceTests.WaitFor(() => !Itf<SwitchInterface>(program, PropertyID.Focus, PropertyElementID.AutoRoiEnable).Switch));
            }
        }

        [Fact]
        public void TheWdrButtonTogglesWdrAndTheMonoCamerasSixteenBitSwitchChoosesY800()
        {
            using (var program = new RunningProgram(device: "DMK Simulated Mono (42000202)"))
            {
                Assert.True(ImageSourceTests.WaitFor(() => program.Item("WDR") != null && program.Model.Device.VideoFormat.StartsWith("Y16")));
                // Each click of WDR flips the static AutoWDR.WDREnabled, and the first click also
                // sets the model's WdrEnabled; both are checked without waiting.
                program.Click("WDR");
                Assert.True(AutoWDR.WDREnabled && program.Model.WdrEnabled);
                program.Click("WDR");
                Assert.False(AutoWDR.WDREnabled);

                // Turning off tone mapping's 16-bit switch on the UI thread must move the device
                // from a Y16 format to a Y800 one.
                program.Ui(() => Itf<SwitchInterface>(program, PropertyID.ToneMapping, PropertyElementID.ToneMapping16Bit).Switch = false);
                Assert.True(ImageSourceTests.WaitFor(() => program.Model.Device.VideoFormat.StartsWith("Y800")));
            }
        }

        [Fact]
        public void ANewCraCameraAsksForTheCalibrationAndKeepsItsChangedStateForTheNextOpen()
        {
            using (var program = new RunningProgram(device: Cra))
            {
                // On a fresh start this camera must show the calibration dialog by itself.
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("CRA Calibration") != null));
                var correction = Itf<SwitchInterface>(program, PropertyID.CRACorrection, PropertyElementID.Value);
                bool pushed = false;
                // Records whether any property change for the CRACalibration element arrives
                // between subscribing and the check after OK.
                program.Model.Device.PropertyChanged += (s, e) => pushed |= e.ElementID == PropertyElementID.CRACalibration;
                Assert.False(correction.Switch);
                // Setting DialogResult to OK accepts the dialog as its OK button would; correction
                // must then switch on and the calibration must have been pushed.
                program.Ui(() => program.Window("CRA Calibration").DialogResult = DialogResult.OK);
                Assert.True(ImageSourceTests.WaitFor(() => correction.Switch));
                Assert.True(pushed);
                // A changed value that must survive the restart below.
                Itf<RangeInterface>(program, PropertyID.Sharpness, PropertyElementID.Value).Value = 9;
            }
            // The second start, with the added true argument, must come back with sharpness 9 and
            // correction on.
            using (var program = new RunningProgram(true, Cra))
            {
                Assert.Equal(9, Itf<RangeInterface>(program, PropertyID.Sharpness, PropertyElementID.Value).Value);
                Assert.True(Itf<SwitchInterface>(program, PropertyID.CRACorrection, PropertyElementID.Value).Switch);
                // Absence cannot be polled for, so a fixed 500 ms gives a calibration dialog time
                // to appear before asserting that none did.
                Thread.Sleep(500);
                Assert.Null(program.Window("CRA Calibration"));
            }
        }
    }
}
