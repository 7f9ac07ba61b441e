/*
 * Builds a modal form that edits a SequenceSettings object through a two-column table, with one
 * row per AddRow call: a caption label beside a flow panel of controls. Each editor starts from
 * the current setting. Next to each editor, an action that copies its value back into the settings
 * is appended to _apply. Those actions run only in OnFormClosed when DialogResult is OK, so the
 * settings object is not touched while the form is open. File name parts get one row each, in the
 * order of settings.Attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// Edits the image sequence settings: file name prefix, target folder, image format, JPEG
    /// quality, interval, the ends after a number of frames or a run time, the hot key that snaps
    /// into the sequence, and which parts (index, time stamp, measure text) follow the prefix in
    /// the file names. OK writes the values into the settings object; Cancel leaves it as it was.
    /// </summary>
    public class SequenceSettingsDialog : Form
    {
        private readonly SequenceSettings _settings;
        /// <summary>
        /// Two columns, so the label and the flow panel added by each AddRow call land side by side
        /// in one row.
        /// </summary>
        private readonly TableLayoutPanel _table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(8) };
        /// <summary>
        /// Write-back actions run in the order they were added. Each reads its control when it
        /// runs, not when it is added.
        /// </summary>
        private readonly List<Action> _apply = new List<Action>();
        /// <summary>
        /// Holds the chosen hot key until OK. The box is read-only, so only the KeyDown handler and
        /// the None button change it.
        /// </summary>
        private Keys _hotKey;

        public SequenceSettingsDialog(SequenceSettings settings)
        {
            _settings = settings;
            Text = "Sequence settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(460, 330);

            var prefix = new TextBox { Name = "FilenamePrefix", Width = 200, Text = settings.FilenamePrefix };
            AddRow("File name prefix", prefix);
            _apply.Add(() => settings.FilenamePrefix = prefix.Text);

            var folder = new TextBox { Name = "TargetDir", Width = 240, Text = settings.TargetDir };
            var browse = new Button { Text = "...", Width = 30 };
            // The folder browser starts at the typed path and changes the box only on OK.
            // TargetDir itself changes only when the whole dialog closes with OK.
            browse.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = folder.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        folder.Text = dialog.SelectedPath;
                }
            };
            AddRow("Target folder", folder, browse);
            _apply.Add(() => settings.TargetDir = folder.Text);

            var format = new ComboBox { Name = "ImageFormat", DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
            // Lists every ImageFileFormat value as a boxed enum. Assigning the boxed setting
            // selects the matching item, because boxed enums compare by value.
            format.Items.AddRange(Enum.GetValues(typeof(ImageFileFormat)).Cast<object>().ToArray());
            format.SelectedItem = settings.ImageFormat;
            var quality = Number("JpegQuality", 0, 100, settings.JpegQuality);
            AddRow("Image format", format, new Label { Text = "JPEG quality", AutoSize = true, Anchor = AnchorStyles.Left }, quality);
            _apply.Add(() => settings.ImageFormat = (ImageFileFormat)format.SelectedItem);
            _apply.Add(() => settings.JpegQuality = (int)quality.Value);

            // Minutes run to 9999 and seconds to 59, so an interval of 90 s is entered as 1 min 30
            // s.
            var intervalMinutes = Number("IntervallMinutes", 0, 9999, settings.IntervallMinutes);
            var intervalSeconds = Number("IntervallSeconds", 0, 59, settings.IntervallSeconds);
            AddRow("Interval (min, s)", intervalMinutes, intervalSeconds);
            _apply.Add(() => settings.IntervallMinutes = (int)intervalMinutes.Value);
            _apply.Add(() => settings.IntervallSeconds = (int)intervalSeconds.Value);

            var framesEnabled = new CheckBox { Name = "EndAfterFramesEnabled", Text = "End after", AutoSize = true, Checked = settings.EndAfterFramesEnabled };
            // At least one frame. The count is kept and written even while the check box is off.
            var frames = Number("EndAfterFrames", 1, 999999, settings.EndAfterFrames);
            AddRow(null, framesEnabled, frames, new Label { Text = "frames", AutoSize = true, Anchor = AnchorStyles.Left });
            _apply.Add(() => settings.EndAfterFramesEnabled = framesEnabled.Checked);
            _apply.Add(() => settings.EndAfterFrames = (int)frames.Value);

            var timeEnabled = new CheckBox { Name = "EndAfterIntervallEnabled", Text = "End after (min, s)", AutoSize = true, Checked = settings.EndAfterIntervallEnabled };
            var endMinutes = Number("EndAfterMinutes", 0, 9999, settings.EndAfterMinutes);
            var endSeconds = Number("EndAfterSeconds", 0, 59, settings.EndAfterSeconds);
            AddRow(null, timeEnabled, endMinutes, endSeconds);
            _apply.Add(() => settings.EndAfterIntervallEnabled = timeEnabled.Checked);
            _apply.Add(() => settings.EndAfterMinutes = (int)endMinutes.Value);
            _apply.Add(() => settings.EndAfterSeconds = (int)endSeconds.Value);

            // The box takes the next key pressed in it; Enter, Escape and Tab keep their dialog use.
            _hotKey = settings.HotKey;
            var hotKey = new TextBox { Name = "HotKey", Width = 120, ReadOnly = true, Text = _hotKey.ToString() };
            hotKey.KeyDown += (s, e) =>
            {
                // Modifier keys pressed alone are skipped, so the box waits for the main key.
                // e.KeyCode carries no modifiers, so pressing Ctrl+F stores F.
                if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.Menu)
                    return;
                _hotKey = e.KeyCode;
                hotKey.Text = _hotKey.ToString();
                // Suppressing the key press keeps the key from being handled further as typed
                // input.
                e.SuppressKeyPress = true;
            };
            var noHotKey = new Button { Text = "None", AutoSize = true };
            // Resets both the stored key and the shown text to Keys.None in one step.
            noHotKey.Click += (s, e) => hotKey.Text = (_hotKey = Keys.None).ToString();
            AddRow("Hot key", hotKey, noHotKey);
            _apply.Add(() => settings.HotKey = _hotKey);

            // One row per file name part, in list order. Only the first part, found by reference,
            // gets the caption. An empty list adds no rows, so Attributes[0] is never read.
            foreach (var attribute in settings.Attributes)
                AddAttribute(attribute, attribute == settings.Attributes[0] ? "File name parts" : null);

            // The OK and Cancel buttons are added after all rows, so they come last in the table.
            MainViewUtil.AddOkCancel(this, _table);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Writes all edits in the order the controls were built. Any other result, including
            // closing the window, discards them.
            if (DialogResult == DialogResult.OK)
                _apply.ForEach(apply => apply());
            base.OnFormClosed(e);
        }

        /// <summary>
        /// A row for a file name part: its check box, and the time stamp's format or the measure
        /// text.
        /// </summary>
        private void AddAttribute(SequenceSettingsAttribute attribute, string caption)
        {
            // The check box's name and text are set below, according to the part's type.
            var enabled = new CheckBox { AutoSize = true, Checked = attribute.Enabled };
            _apply.Add(() => attribute.Enabled = enabled.Checked);

            // The type is tested with as. A part that is neither a time stamp nor a measure, such
            // as the index, gets only a check box.
            var timeStamp = attribute as SequenceSettingsTimeStampAttribute;
            var measure = attribute as SequenceSettingsMeasureAttribute;
            if (timeStamp != null)
            {
                enabled.Name = "TimeStamp";
                enabled.Text = "Time stamp";
                var mode = new ComboBox { Name = "TimestampMode", DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
                mode.Items.AddRange(Enum.GetValues(typeof(TimestampMode)).Cast<object>().ToArray());
                mode.SelectedItem = timeStamp.Mode;
                AddRow(caption, enabled, mode);
                _apply.Add(() => timeStamp.Mode = (TimestampMode)mode.SelectedItem);
            }
            else if (measure != null)
            {
                enabled.Name = "Measure";
                enabled.Text = "Text";
                var text = new TextBox { Name = "MeasureText", Width = 160, Text = measure.Text };
                AddRow(caption, enabled, text);
                _apply.Add(() => measure.Text = text.Text);
            }
            else
            {
                enabled.Name = "Index";
                enabled.Text = "Index";
                AddRow(caption, enabled);
            }
        }

        private static NumericUpDown Number(string name, int minimum, int maximum, int value)
        {
            // NumericUpDown.Value throws outside Minimum..Maximum, so the stored value is clamped
            // first. For example, IntervallSeconds 75 with maximum 59 shows 59, and OK writes 59
            // back.
            return new NumericUpDown { Name = name, Minimum = minimum, Maximum = maximum, Width = 70, Value = Math.Max(minimum, Math.Min(maximum, value)) };
        }

        private void AddRow(string caption, params Control[] controls)
        {
            // WrapContents false keeps a row's controls on one line.
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
            row.Controls.AddRange(controls);
            // A null caption still adds an empty label, so every row fills both columns and the
            // next row stays aligned.
            _table.Controls.Add(new Label { Text = caption ?? string.Empty, AutoSize = true, Anchor = AnchorStyles.Left });
            _table.Controls.Add(row);
        }
    }
}
