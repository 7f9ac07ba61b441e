using System.Drawing;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// Helpers for the main window's menus and dialogs.
    /// </summary>
    public static class MainViewUtil
    {
        /// <summary>
        /// The menu icon of the given name. The icons' art is missing, so this gives a new blank
        /// placeholder image (Properties.Resources.Placeholder) for every name and never fails.
        /// </summary>
        public static Image TryGetImage(Control owner, string name)
        {
            return Properties.Resources.Placeholder;
        }

        /// <summary>
        /// Fills the dialog with its content above OK and Cancel, its accept and cancel buttons.
        /// </summary>
        public static void AddOkCancel(Form dialog, Control content)
        {
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            dialog.Controls.Add(content);
            dialog.Controls.Add(buttons);
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
        }
    }
}
