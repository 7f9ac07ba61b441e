/*
 * Builds a settings form from a three-column table, one AddRow call per setting, and fills every
 * control from the given RecordingSettings. UpdateEnabled keeps each dependent control's Enabled
 * state in step with its check boxes. Codec configuration and file selection are handed to the
 * owning plugin through SetCodec, ShowCodecDialog and OnSelectFilename. Only the OK click reads
 * the controls back: it builds a fresh RecordingSettings from them and passes it to Override on
 * the object held in Settings, so that object changes only on OK.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace PluginAviCapture
{
    /// <summary>
    /// Edits a RecordingSettings. OK copies the edits into the settings given to the constructor,
    /// Cancel leaves them unchanged. Each value that has a flag is editable only while its flag is set.
    /// </summary>
    public class RecordingSettingsDialog : Form
    {
        /// <summary>
        /// The owning plugin, used for codec selection, the codec dialog and the save-file dialog.
        /// </summary>
        private readonly PluginAviCapture _plugin;
        /// <summary>
        /// The three columns hold a label or flag check box, the value control, and an optional
        /// button; AutoSize with Dock Fill lets the form size follow the rows.
        /// </summary>
        private readonly TableLayoutPanel _table = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Dock = DockStyle.Fill };

        private readonly ComboBox _cmbContainer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox _cmbCodec = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        private readonly Button _cmdCodecConfigure = new Button { Text = "Configure" };
        private readonly CheckBox _chkUncompressed = new CheckBox { Text = "Uncompressed", AutoSize = true };
        private readonly CheckBox _chkUnspecified = new CheckBox { Text = "Unspecified", AutoSize = true };
        private readonly CheckBox _chkAutomatedFilename = new CheckBox { Text = "Automated filename", AutoSize = true };
        private readonly TextBox _txtTargetDirectory = new TextBox { Width = 200 };
        private readonly Button _cmdTargetDirectory = new Button { Text = "..." };
        private readonly TextBox _txtFilenamePrefix = new TextBox { Width = 200 };
        private readonly CheckBox _chkIndex = new CheckBox { Text = "Index", AutoSize = true };
        /// <summary>
        /// Minimum stays at the NumericUpDown default of 0, so an index can run from 0 to
        /// int.MaxValue.
        /// </summary>
        private readonly NumericUpDown _numIndex = new NumericUpDown { Maximum = int.MaxValue };
        private readonly CheckBox _chkTimeStamp = new CheckBox { Text = "Time stamp mode", AutoSize = true };
        /// <summary>
        /// With the default Minimum of 0, only modes 0 and 1 can be chosen.
        /// </summary>
        private readonly NumericUpDown _numTimeStampMode = new NumericUpDown { Maximum = 1 };
        private readonly TextBox _txtVideoFileName = new TextBox { Width = 200 };
        private readonly Button _cmdVideoFileName = new Button { Text = "..." };
        private readonly CheckBox _chkStopAfterTime = new CheckBox { Text = "Stop after (hh:mm:ss)", AutoSize = true };
        private readonly TextBox _txtStopAfterTime = new TextBox();
        private readonly CheckBox _chkStopAfterFrameNumber = new CheckBox { Text = "Stop after frames", AutoSize = true };
        /// <summary>
        /// A frame count of 0 cannot be entered, since the lower bound is 1.
        /// </summary>
        private readonly NumericUpDown _numStopAfterFrameNumber = new NumericUpDown { Minimum = 1, Maximum = int.MaxValue };
        private readonly CheckBox _chkCaptureOneOutOf = new CheckBox { Text = "Capture one out of", AutoSize = true };
        private readonly NumericUpDown _numCaptureOneOutOf = new NumericUpDown { Minimum = 1, Maximum = int.MaxValue };
        /// <summary>
        /// Clicking sets the form's DialogResult to OK, which ends ShowDialog; the plugin checks
        /// that result before using Settings.
        /// </summary>
        private readonly Button _cmdOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
        /// <summary>
        /// Has no Click handler, so Cancel, or Escape through CancelButton, closes the form without
        /// touching Settings.
        /// </summary>
        private readonly Button _cmdCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public RecordingSettingsDialog(PluginAviCapture plugin, RecordingSettings settings)
        {
            _plugin = plugin;
            Settings = settings;

            Text = "Recording settings";
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Enter presses OK, which runs _cmdOk_Click just as a mouse click does.
            AcceptButton = _cmdOk;
            CancelButton = _cmdCancel;

            AddRow(new Label { Text = "Container", AutoSize = true }, _cmbContainer, null);
            AddRow(new Label { Text = "Codec", AutoSize = true }, _cmbCodec, _cmdCodecConfigure);
            AddRow(_chkUncompressed, _chkUnspecified, null);
            AddRow(new Label { Text = "Video file", AutoSize = true }, _txtVideoFileName, _cmdVideoFileName);
            AddRow(_chkAutomatedFilename, null, null);
            AddRow(new Label { Text = "Target directory", AutoSize = true }, _txtTargetDirectory, _cmdTargetDirectory);
            AddRow(new Label { Text = "Filename prefix", AutoSize = true }, _txtFilenamePrefix, null);
            AddRow(_chkIndex, _numIndex, null);
            AddRow(_chkTimeStamp, _numTimeStampMode, null);
            AddRow(_chkStopAfterTime, _txtStopAfterTime, null);
            AddRow(_chkStopAfterFrameNumber, _numStopAfterFrameNumber, null);
            AddRow(_chkCaptureOneOutOf, _numCaptureOneOutOf, null);
            // The first cell is left empty, so OK sits under the value column and Cancel under the
            // button column.
            AddRow(null, _cmdOk, _cmdCancel);
            Controls.Add(_table);

            // The plugin shows the codec list without its first three entries; so does this dialog.
            _cmbContainer.Items.Add("Avi");
            _cmbCodec.Items.AddRange(AviWriter.AviCodec.AvailableCodecs.Skip(3).ToArray());

            // If ContainerType is not "Avi", null included, nothing is selected and OK will store
            // null.
            _cmbContainer.SelectedItem = settings.ContainerType;
            _cmbCodec.SelectedItem = settings.Codec;
            // A codec name that is not in the list, such as one dropped by Skip(3), falls back to
            // the first listed codec.
            if (_cmbCodec.SelectedIndex < 0 && _cmbCodec.Items.Count > 0)
                _cmbCodec.SelectedIndex = 0;
            _chkUncompressed.Checked = settings.Uncompressed;
            _chkUnspecified.Checked = settings.Unspecified;
            _chkAutomatedFilename.Checked = settings.AutomatedFilenameEnabled;
            _txtTargetDirectory.Text = settings.TargetDirectory;
            _txtFilenamePrefix.Text = settings.FilenamePrefix;
            _chkIndex.Checked = settings.IndexEnabled;
            // NumericUpDown throws when Value is set outside Minimum..Maximum, so the settings
            // must hold values in range: Index 0 or more, TimeStampMode 0 or 1,
            // StopAfterFrameNumber and CaptureOneOutOf at least 1.
            _numIndex.Value = settings.Index;
            _chkTimeStamp.Checked = settings.TimeStampEnabled;
            _numTimeStampMode.Value = settings.TimeStampMode;
            _txtVideoFileName.Text = settings.VideoFileName;
            _chkStopAfterTime.Checked = settings.StopAfterTimeEnabled;
            _txtStopAfterTime.Text = settings.StopAfterTime;
            _chkStopAfterFrameNumber.Checked = settings.StopAfterFrameNumberEnabled;
            _numStopAfterFrameNumber.Value = settings.StopAfterFrameNumber;
            _chkCaptureOneOutOf.Checked = settings.CaptureOneOutOfEnabled;
            _numCaptureOneOutOf.Value = settings.CaptureOneOutOf;

            // The handlers are attached after the values are loaded, and UpdateEnabled is then
            // called once, so the initial enabled state matches the loaded flags.
            foreach (var flag in new[] { _chkAutomatedFilename, _chkIndex, _chkTimeStamp, _chkStopAfterTime, _chkStopAfterFrameNumber, _chkCaptureOneOutOf })
                flag.CheckedChanged += (s, e) => UpdateEnabled();
            UpdateEnabled();

            _cmdCodecConfigure.Click += _cmdCodecConfigure_Click;
            _cmdVideoFileName.Click += _cmdVideoFileName_Click;
            _cmdTargetDirectory.Click += _cmdTargetDirectory_Click;
            _cmdOk.Click += _cmdOk_Click;
        }

        /// <summary>
        /// The settings given to the constructor; after OK they hold the edits.
        /// </summary>
        public RecordingSettings Settings { get; private set; }

        private void AddRow(Control left, Control value, Control button)
        {
            // RowCount++ yields the old count, so the first call fills row 0 and each call adds
            // one row.
            int row = _table.RowCount++;
            var cells = new[] { left, value, button };
            for (int column = 0; column < cells.Length; column++)
            {
                // A null cell is skipped, which leaves that column of the row empty.
                if (cells[column] != null)
                {
                    cells[column].Anchor = AnchorStyles.Left;
                    _table.Controls.Add(cells[column], column, row);
                }
            }
        }

        private void UpdateEnabled()
        {
            // Automated naming and a fixed file name exclude each other. With automated set, the
            // video file controls are disabled and the directory, prefix, index and time stamp
            // controls are enabled; clearing it reverses this.
            bool automated = _chkAutomatedFilename.Checked;
            _txtVideoFileName.Enabled = _cmdVideoFileName.Enabled = !automated;
            _txtTargetDirectory.Enabled = _cmdTargetDirectory.Enabled = automated;
            _txtFilenamePrefix.Enabled = _chkIndex.Enabled = _chkTimeStamp.Enabled = automated;
            // A numeric value is enabled only when both automated naming and its own flag are set;
            // for example, Index checked with automated cleared leaves _numIndex disabled.
            _numIndex.Enabled = automated && _chkIndex.Checked;
            _numTimeStampMode.Enabled = automated && _chkTimeStamp.Checked;
            // The stop and capture limits depend on their own flags alone, independent of
            // automated naming.
            _txtStopAfterTime.Enabled = _chkStopAfterTime.Checked;
            _numStopAfterFrameNumber.Enabled = _chkStopAfterFrameNumber.Checked;
            _numCaptureOneOutOf.Enabled = _chkCaptureOneOutOf.Checked;
        }

        /// <summary>
        /// The codec becomes the plugin's current one first, since the plugin stores the settings
        /// of its current codec when its dialog is accepted.
        /// </summary>
        private void _cmdCodecConfigure_Click(object sender, EventArgs e)
        {
            // SetCodec makes the chosen codec the plugin's current one at once, even if this
            // dialog is cancelled later. If creating it fails, SetCodec returns the previous
            // codec, which is then configured instead, and ShowCodecDialog does nothing for null.
            _plugin.ShowCodecDialog(_plugin.SetCodec((string)_cmbCodec.SelectedItem));
        }

        private void _cmdVideoFileName_Click(object sender, EventArgs e)
        {
            // A local copy is passed by ref, so the text box changes only when the save dialog
            // returns OK.
            string filename = _txtVideoFileName.Text;
            if (_plugin.OnSelectFilename(ref filename) == DialogResult.OK)
                _txtVideoFileName.Text = filename;
        }

        private void _cmdTargetDirectory_Click(object sender, EventArgs e)
        {
            // The using block disposes the folder dialog, and passing this form as owner keeps the
            // folder dialog modal to the settings dialog.
            using (var dlg = new FolderBrowserDialog { SelectedPath = _txtTargetDirectory.Text })
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    _txtTargetDirectory.Text = dlg.SelectedPath;
            }
        }

        private void _cmdOk_Click(object sender, EventArgs e)
        {
            // Every field is read regardless of its flag, so disabled controls still contribute
            // their current values.
            var edited = new RecordingSettings
            {
                ContainerType = (string)_cmbContainer.SelectedItem,
                Codec = (string)_cmbCodec.SelectedItem,
                Uncompressed = _chkUncompressed.Checked,
                Unspecified = _chkUnspecified.Checked,
                AutomatedFilenameEnabled = _chkAutomatedFilename.Checked,
                TargetDirectory = _txtTargetDirectory.Text,
                FilenamePrefix = _txtFilenamePrefix.Text,
                IndexEnabled = _chkIndex.Checked,
                Index = (int)_numIndex.Value,
                TimeStampEnabled = _chkTimeStamp.Checked,
                TimeStampMode = (int)_numTimeStampMode.Value,
                VideoFileName = _txtVideoFileName.Text,
                StopAfterTimeEnabled = _chkStopAfterTime.Checked,
                StopAfterTime = _txtStopAfterTime.Text,
                StopAfterFrameNumberEnabled = _chkStopAfterFrameNumber.Checked,
                StopAfterFrameNumber = (int)_numStopAfterFrameNumber.Value,
                CaptureOneOutOfEnabled = _chkCaptureOneOutOf.Checked,
                CaptureOneOutOf = (int)_numCaptureOneOutOf.Value,
            };
            // Settings keeps referring to the constructor's object; edited only carries the new
            // values into Override.
            Settings.Override(edited);
        }
    }
}
