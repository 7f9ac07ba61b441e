using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ImageSource;

namespace ICCapture.Net
{
    /// <summary>
    /// Lets the user pick the settings of a device: frame size ("WxH"), frame rate, video norm
    /// and input channel, each from the device's lists. A list the device lacks stays empty.
    /// </summary>
    public class DeviceDialog : Form
    {
        private readonly TableLayoutPanel _table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(8) };
        private readonly ComboBox _size;
        private readonly ComboBox _framerate;
        private readonly ComboBox _videoNorm;
        private readonly ComboBox _inputChannel;

        /// <summary>
        /// The given values are selected; an empty one selects the device's current value.
        /// </summary>
        public DeviceDialog(VideoCaptureDevice device, string size, string framerate, string videoNorm, string inputChannel)
        {
            Text = "Device";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 180);

            _table.Controls.Add(new Label { Text = "Device", AutoSize = true, Anchor = AnchorStyles.Left });
            _table.Controls.Add(new Label { Text = device == null ? string.Empty : device.ToString(), AutoSize = true, Anchor = AnchorStyles.Left });
            _size = AddList("Video format", Read(() => Sizes(device.VideoFormats).ToList()), size, Read(() => device.VideoFormatCurrent.Width + "x" + device.VideoFormatCurrent.Height));
            _framerate = AddList("Frame rate", Read(() => device.Framerates.ToList()), framerate, Read(() => device.Framerate));
            _videoNorm = AddList("Video norm", Read(() => device.VideoNorms.ToList()), videoNorm, Read(() => device.VideoNorm));
            _inputChannel = AddList("Input channel", Read(() => device.InputChannels.ToList()), inputChannel, Read(() => device.InputChannel));

            MainViewUtil.AddOkCancel(this, _table);
        }

        public string FrameSize { get { return Selected(_size); } }
        public string Framerate { get { return Selected(_framerate); } }
        public string VideoNorm { get { return Selected(_videoNorm); } }
        public string InputChannel { get { return Selected(_inputChannel); } }

        /// <summary>
        /// The distinct frame sizes of the formats (e.g. "Y800 (640x480)" gives "640x480"),
        /// smallest first.
        /// </summary>
        private static IEnumerable<string> Sizes(IEnumerable<string> formats)
        {
            return formats.Select(f => Regex.Match(f, @"(\d+)x(\d+)")).Where(m => m.Success)
                .OrderBy(m => long.Parse(m.Groups[1].Value) * long.Parse(m.Groups[2].Value))
                .Select(m => m.Value).Distinct();
        }

        /// <summary>
        /// The value, or the default when the device cannot give it (no device, or not supported).
        /// </summary>
        private static T Read<T>(Func<T> read)
        {
            try
            {
                return read();
            }
            catch
            {
                return default(T);
            }
        }

        private ComboBox AddList(string caption, IEnumerable<string> values, string value, string current)
        {
            var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            list.Items.AddRange((values ?? Enumerable.Empty<string>()).Cast<object>().ToArray());
            list.SelectedItem = string.IsNullOrEmpty(value) ? current : value;
            if (list.SelectedIndex < 0 && list.Items.Count > 0)
                list.SelectedIndex = 0;
            list.Enabled = list.Items.Count > 0;
            _table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            _table.Controls.Add(list);
            return list;
        }

        private static string Selected(ComboBox list)
        {
            return list.SelectedItem == null ? string.Empty : list.SelectedItem.ToString();
        }
    }
}
