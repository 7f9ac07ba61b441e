// Stand-in for the AviWriter library (AVI files written through Video for Windows): the
// codec's settings dialog, here the Motion JPEG quality.
using System.Drawing;
using System.Windows.Forms;

namespace AviWriter
{
    /// <summary>
    /// Edits the JPEG quality of a codec.
    /// </summary>
    internal class AviCodecDialog : Form
    {
        private readonly NumericUpDown _quality = new NumericUpDown { Minimum = 1, Maximum = 100, Location = new Point(80, 12), Width = 60 };

        public AviCodecDialog(string codecName, int quality)
        {
            Text = codecName;
            ClientSize = new Size(240, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            _quality.Value = quality;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(70, 45) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(155, 45) };
            Controls.Add(new Label { Text = "Quality", Location = new Point(12, 14), AutoSize = true });
            Controls.Add(_quality);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public int Quality
        {
            get { return (int)_quality.Value; }
        }
    }
}
