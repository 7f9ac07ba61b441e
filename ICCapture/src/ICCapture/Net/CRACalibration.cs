using System.Drawing;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// Asks the user to put a white target in front of the camera for the CRA (lens shading)
    /// calibration. OK means the target is in place.
    /// </summary>
    public class CRACalibration : Form
    {
        /// <summary>
        /// start is true when the dialog opens by itself for a camera that has no calibration yet.
        /// </summary>
        public CRACalibration(bool start)
        {
            Text = "CRA Calibration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(380, 130);

            var message = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(356, 70),
                Text = (start ? "This camera has not been calibrated yet. " : string.Empty)
                    + "Point the camera at an evenly lit white target, then press OK to calibrate."
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(212, 94), Size = new Size(75, 25) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(293, 94), Size = new Size(75, 25) };
            Controls.AddRange(new Control[] { message, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
