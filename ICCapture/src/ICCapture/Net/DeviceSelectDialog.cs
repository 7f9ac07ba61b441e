/*
 * Shows the given device names in a list with the first one preselected, and gives the chosen one
 * through SelectedDevice once the dialog closes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// Asks the user which device to open.
    /// </summary>
    public class DeviceSelectDialog : Form
    {
        private readonly ListBox _devices = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public DeviceSelectDialog(IEnumerable<string> devices)
        {
            Text = "Select device";
            ClientSize = new Size(320, 220);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            _devices.Items.AddRange(devices.Cast<object>().ToArray());
            if (_devices.Items.Count > 0)
                _devices.SelectedIndex = 0;

            // Setting DialogResult closes a modal dialog, so a double-click accepts the selected
            // entry like OK.
            _devices.DoubleClick += (s, e) => { DialogResult = DialogResult.OK; };
            MainViewUtil.AddOkCancel(this, _devices);
        }

        /// <summary>
        /// The chosen device's unique name, or null.
        /// </summary>
        public string SelectedDevice
        {
            // Null when nothing is selected, as with an empty list.
            get { return _devices.SelectedItem as string; }
        }
    }
}
