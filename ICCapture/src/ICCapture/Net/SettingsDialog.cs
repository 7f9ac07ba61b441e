/*
 * Shows a PropertyGrid bound directly to the given object, so each edit changes the object at
 * once. The single Close button is both accept and cancel button, so Enter and Escape both close
 * with OK, and nothing is undone.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// A window that edits the public properties of a filter in place.
    /// </summary>
    public class SettingsDialog : Form
    {
        public SettingsDialog(object settings, string title)
        {
            Text = title;
            ClientSize = new Size(380, 420);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;

            var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new PropertyGrid { SelectedObject = settings, Dock = DockStyle.Fill, ToolbarVisible = false });
            Controls.Add(close);
            AcceptButton = close;
            CancelButton = close;
        }
    }
}
