/*
 * Runs the image sequence and histogram features through the program's UI with the simulated
 * colour camera. A Program subclass points sequence output at a new temporary folder and sets
 * prefix seq, PNG and a 1 s interval. It removes that folder on dispose. Tests start runs from the
 * timer dialog and change settings either on the model directly or through the settings dialog.
 * They then check the written files by name, count and format. Protected handlers such as
 * OnKeyDown and OnPaint are invoked through RunningProgram.Call to stand in for key presses and
 * painting.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ICCapture.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The image sequence (timer dialog, settings dialog, hot key and button) and the histogram,
    /// each in the program as a user runs it with the simulated colour camera open.
    /// </summary>
    [Collection("ICCapture")]
    public class SequenceTests
    {
        /// <summary> The program with the colour camera chosen at a fresh start, saving sequences to a folder of its own. </summary>
        sealed class Program : RunningProgram
        {
            /// <summary>
            /// A new Guid per instance keeps each test's output files apart.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "sequence-" + Guid.NewGuid().ToString("N"));

            public Program()
                : base(device: "DFK Simulated Color (41000101)")
            {
                Directory.CreateDirectory(Dir);
                // Settings are written only once the sequence process exists, with up to 10 s to
                // wait for it.
                Assert.True(ImageSourceTests.WaitFor(() => Model.ImageSequenceProcess != null, 10000));
                var settings = Model.SequenceSettings;
                settings.TargetDir = Dir;
                settings.FilenamePrefix = "seq";
                settings.ImageFormat = ImageFileFormat.Png;
                // A 1 s interval keeps the frame-limit runs short: 3 frames take about 3 s.
                settings.IntervallSeconds = 1;
            }

            /// <summary>
            /// Names sorted by name; the zero-padded counter (seq_0000, seq_0001) makes index i the
            /// i-th file written.
            /// </summary>
            public string[] Files { get { return Directory.GetFiles(Dir).Select(Path.GetFileName).OrderBy(f => f).ToArray(); } }

            public Form Open(string button, string caption)
            {
                Click(button);
                Assert.True(ImageSourceTests.WaitFor(() => Window(caption) != null));
                return Window(caption);
            }

            /// <summary> The control in the window with the name or text. </summary>
            public T Find<T>(Form window, string name) where T : Control
            {
                // First throws when nothing matches, which fails the test; with several matches,
                // the first one that All yields wins.
                return Ui(() => All(window).OfType<T>().First(c => c.Name == name || c.Text == name));
            }

            /// <summary> Starts a run from the timer dialog; returns the dialog. </summary>
            public Form StartRun()
            {
                // Start is clicked on the UI thread; callers watch the returned dialog's
                // IsDisposed to see the run end.
                var timer = Open("SequenceTimer", "Sequence timer");
                Ui(() => Find<Button>(timer, "Start").PerformClick());
                return timer;
            }

            public override void Dispose()
            {
                // The program is disposed first, so it has shut down before its output folder is
                // deleted recursively.
                base.Dispose();
                Directory.Delete(Dir, true);
            }
        }

        [Fact]
        public void ATimedRunWritesOneFilePerIntervalUntilTheFrameLimitAndClosesTheTimer()
        {
            using (var program = new Program())
            {
                program.Model.SequenceSettings.EndAfterFramesEnabled = true;
                program.Model.SequenceSettings.EndAfterFrames = 3;
                var timer = program.StartRun();
                // The label's count must reach 2 while running; the dialog then closes by itself
                // at the limit of 3, leaving exactly 3 files.
                Assert.True(ImageSourceTests.WaitFor(() => program.Ui(() => timer.Controls.OfType<Label>().Single().Text.Contains("Images: 2"))));
                Assert.True(ImageSourceTests.WaitFor(() => timer.IsDisposed && program.Files.Length == 3));
                // Each name is the prefix, a 4-digit counter from 0000, three two-digit groups and
                // .png; the settings test shows the groups go away when TimeStamp is off.
                for (int i = 0; i < 3; i++)
                    Assert.Matches(@"^seq_000" + i + @"_\d\d-\d\d-\d\d\.png$", program.Files[i]);
                // Content is checked as well: the decoded image's raw format must be PNG, not just
                // the extension.
                using (var image = Image.FromFile(Path.Combine(program.Dir, program.Files[0])))
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Png.Guid, image.RawFormat.Guid);
            }
        }

        [Fact]
        public void TheRunTimeEndsARunAlsoWhenAnEarlierRunWasStopped()
        {
            using (var program = new Program())
            {
                program.Model.SequenceSettings.EndAfterIntervallEnabled = true;
                program.Model.SequenceSettings.EndAfterMinutes = 0;
                program.Model.SequenceSettings.EndAfterSeconds = 3;
                // The first run's end timer must not end the second run.
                var first = program.StartRun();
                // Stop is waited for until it is enabled, and only then clicked.
                Assert.True(ImageSourceTests.WaitFor(() => program.Ui(() => program.Find<Button>(first, "Stop").Enabled)));
                program.Ui(() => program.Find<Button>(first, "Stop").PerformClick());
                // The first run began at least 1 s before the second, so its 3 s end timer, if
                // still live, would end the second run after about 2 s, below the 2.8 s lower
                // bound.
                Thread.Sleep(1000);
                var started = DateTime.Now;
                var timer = program.StartRun();
                Assert.True(ImageSourceTests.WaitFor(() => timer.IsDisposed, 8000));
                // A 2.8 to 5 s window around the 3 s run time allows for start-up and polling
                // delays.
                Assert.InRange((DateTime.Now - started).TotalSeconds, 2.8, 5);
            }
        }

        [Fact]
        public void ARunWithoutRunTimeAfterOneEndedByItsRunTimeGoesOnToItsFrameLimit()
        {
            using (var program = new Program())
            {
                var settings = program.Model.SequenceSettings;
                settings.EndAfterIntervallEnabled = true;
                settings.EndAfterMinutes = 0;
                settings.EndAfterSeconds = 2;
                var first = program.StartRun();
                Assert.True(ImageSourceTests.WaitFor(() => first.IsDisposed, 8000));
                // After a run ended by its 2 s run time, the run time is switched off and a
                // 3-frame limit set; the new prefix lets only the second run's files be counted.
                settings.EndAfterIntervallEnabled = false;
                settings.EndAfterFramesEnabled = true;
                settings.EndAfterFrames = 3;
                settings.FilenamePrefix = "next";
                var second = program.StartRun();
                Assert.True(ImageSourceTests.WaitFor(() => second.IsDisposed, 8000));
                Assert.True(ImageSourceTests.WaitFor(() => program.Files.Count(f => f.StartsWith("next")) == 3));
            }
        }

        [Fact]
        public void TheButtonAndTheHotKeyEachAddTheNextFile()
        {
            using (var program = new Program())
            {
                // F5 is set on the model; the button and the key must each add one file, with
                // numbering running on from 0000 to 0001.
                program.Model.SequenceSettings.HotKey = Keys.F5;
                program.Click("SnapToSequence");
                Assert.True(ImageSourceTests.WaitFor(() => program.Files.Length == 1));
                // Calls the main form's OnKeyDown with F5, as a key press reaching the form would.
                program.Ui(() => Program.Call(program.Form, "OnKeyDown", new KeyEventArgs(Keys.F5)));
                Assert.True(ImageSourceTests.WaitFor(() => program.Files.Length == 2));
                Assert.StartsWith("seq_0000_", program.Files[0]);
                Assert.StartsWith("seq_0001_", program.Files[1]);
            }
        }

        [Fact]
        public void TheSettingsDialogSetsTheNextRunAndTheSettingsAreStored()
        {
            using (var program = new Program())
            {
                // Cancel keeps the settings.
                var dialog = program.Open("SequenceSettings", "Sequence settings");
                program.Ui(() => program.Find<TextBox>(dialog, "FilenamePrefix").Text = "other");
                // Setting DialogResult to Cancel closes the dialog; the typed prefix must not
                // reach the model.
                program.Ui(() => dialog.DialogResult = DialogResult.Cancel);
                Assert.True(ImageSourceTests.WaitFor(() => program.Window("Sequence settings") == null));
                Assert.Equal("seq", program.Model.SequenceSettings.FilenamePrefix);

                dialog = program.Open("SequenceSettings", "Sequence settings");
                // All edits and the OK happen in one UI call, so the dialog is accepted with every
                // field already set.
                program.Ui(() =>
                {
                    program.Find<TextBox>(dialog, "FilenamePrefix").Text = "probe";
                    program.Find<ComboBox>(dialog, "ImageFormat").SelectedItem = ImageFileFormat.Bmp;
                    program.Find<CheckBox>(dialog, "EndAfterFramesEnabled").Checked = true;
                    program.Find<NumericUpDown>(dialog, "EndAfterFrames").Value = 1;
                    program.Find<CheckBox>(dialog, "TimeStamp").Checked = false;
                    program.Find<CheckBox>(dialog, "Measure").Checked = true;
                    program.Find<TextBox>(dialog, "MeasureText").Text = "dish1";
                    // The hot key box takes its value from a key press, so F7 is sent through its
                    // OnKeyDown rather than typed as text.
                    Program.Call(program.Find<TextBox>(dialog, "HotKey"), "OnKeyDown", new KeyEventArgs(Keys.F7));
                    dialog.DialogResult = DialogResult.OK;
                });
                var timer = program.StartRun();
                Assert.True(ImageSourceTests.WaitFor(() => timer.IsDisposed && program.Files.Length == 1));
                // The name traces the dialog's values: prefix probe, counter 0000, no time groups
                // with TimeStamp off, measure text dish1, and .bmp; the frame limit of 1 makes it
                // the only file.
                Assert.Equal("probe_0000_dish1.bmp", program.Files[0]);
            }
            // A new MainViewModel made after the program has closed must read back the dialog's
            // values; the measure attribute is the third entry of Attributes.
            var stored = new MainViewModel().SequenceSettings;
            Assert.Equal("probe", stored.FilenamePrefix);
            Assert.Equal(Keys.F7, stored.HotKey);
            Assert.Equal("dish1", ((SequenceSettingsMeasureAttribute)stored.Attributes[2]).Text);
        }

        [Fact]
        public void TheHistogramDrawsTheLiveImageInEachModeAndScale()
        {
            using (var program = new Program())
            {
                var dialog = (HistogramDialog)program.Open("Histogram", "Histogram");
                // Sets mode index, linear or log scale and the zero option on the UI thread, then
                // paints the dialog into a bitmap.
                Bitmap draw(int mode, bool log, bool zeros)
                {
                    program.Ui(() =>
                    {
                        program.Find<ComboBox>(dialog, "cboMode").SelectedIndex = mode;
                        program.Find<RadioButton>(dialog, (log ? "radioLog" : "radioLinear")).Checked = true;
                        program.Find<CheckBox>(dialog, "chkZero").Checked = zeros;
                    });
                    return Paint(program, dialog);
                }
                int count(Bitmap bmp, Color color)
                {
                    // Counts pixels whose ARGB equals the colour exactly, walking the bitmap row
                    // by row through i % width and i / width.
                    return Enumerable.Range(0, bmp.Width * bmp.Height).Count(i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb() == color.ToArgb());
                }

                var rgb = draw(0, false, false);
                // Mode 0 must draw red, green and blue; modes 2, 3 and 4 must each draw their own
                // colour, named in the failure message.
                Assert.All(new[] { Color.Red, Color.Green, Color.Blue }, c => Assert.True(count(rgb, c) > 0));
                foreach (var (mode, color) in new[] { (2, Color.Green), (3, Color.Blue), (4, Color.Gray) })
                    Assert.True(count(draw(mode, false, false), color) > 0, color.Name);
                var linear = draw(1, false, false);
                var log = draw(1, true, false);
                // In mode 1 the log scale must cover more red pixels than linear, and yellow must
                // appear only once the zero option is checked.
                Assert.True(count(log, Color.Red) > count(linear, Color.Red));
                Assert.Equal(0, count(log, Color.Yellow));
                Assert.True(count(draw(1, true, true), Color.Yellow) > 0);
            }
        }

        /// <summary> The dialog's own paint, after the next frame has reached it, into a bitmap. </summary>
        static Bitmap Paint(Program program, HistogramDialog dialog)
        {
            Thread.Sleep(300);
            return program.Ui(() =>
            {
                var bmp = new Bitmap(dialog.ClientSize.Width, dialog.ClientSize.Height);
                using (var g = Graphics.FromImage(bmp))
                {
                    // A known white background means the colour counts reflect only what OnPaint
                    // draws.
                    g.Clear(Color.White);
                    // OnPaint gets the bitmap's Graphics and a clip rectangle covering the whole
                    // client area.
                    Program.Call(dialog, "OnPaint", new PaintEventArgs(g, new Rectangle(Point.Empty, bmp.Size)));
                }
                return bmp;
            });
        }
    }
}
