using System;
using System.Drawing;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// Starts and stops the timed image sequence and shows its progress: the number of saved
    /// images and the time to the next one. It closes when the sequence stops (Stop, the frame
    /// limit or the run time).
    /// </summary>
    public class SequenceTimerDialog : Form
    {
        private readonly ImageSequenceProcess _process;
        private readonly Label _status = new Label { Dock = DockStyle.Fill, Padding = new Padding(8) };
        private readonly Button _start = new Button { Text = "Start" };
        private readonly Button _stop = new Button { Text = "Stop" };
        private readonly Timer _timer = new Timer { Interval = 250 };

        public SequenceTimerDialog(ImageSequenceProcess process)
        {
            _process = process;
            Text = "Sequence timer";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            ClientSize = new Size(280, 110);

            var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Bottom };
            buttons.Controls.Add(_start);
            buttons.Controls.Add(_stop);
            Controls.Add(_status);
            Controls.Add(buttons);

            _start.Click += (s, e) => { if (_process != null) _process.Start(true); };
            _stop.Click += (s, e) => { if (_process != null) _process.Stop(); };
            _timer.Tick += (s, e) => ShowStatus();
            _timer.Start();
            ShowStatus();
            if (_process != null)
                _process.Stopped += Process_Stopped;
        }

        /// <summary>
        /// Raised on the sequence thread, or on the UI thread by Stop.
        /// </summary>
        private void Process_Stopped(object sender, EventArgs e)
        {
            try
            {
                BeginInvoke((Action)Close);
            }
            catch (InvalidOperationException)
            {
                // Already closed.
            }
        }

        private void ShowStatus()
        {
            bool running = _process != null && _process.IsRunning;
            _start.Enabled = _process != null && !running;
            _stop.Enabled = running;
            _status.Text = _process == null
                ? "No device"
                : string.Format("{0}\nImages: {1}\nNext image in: {2:0.0} s", running ? "Running" : "Stopped",
                    _process.FrameCount, Math.Max(0, _process.TimeToNextImage) / 1000.0);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _timer.Dispose();
            if (_process != null)
                _process.Stopped -= Process_Stopped;
            base.OnFormClosed(e);
        }
    }
}
