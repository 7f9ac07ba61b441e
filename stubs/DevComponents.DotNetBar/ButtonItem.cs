// Stand-in for DevComponents.DotNetBar (the ribbon UI library, which cannot be had here):
// ButtonItem, a ribbon button, shown as a push-like check box with its image above the text.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// A ribbon button. A button with sub items opens them in a drop-down window below it when
    /// clicked.
    /// </summary>
    public class ButtonItem : BaseItem
    {
        private Form _dropDown;

        public ButtonItem() : base(new CheckBox
        {
            Appearance = Appearance.Button,
            AutoCheck = false,
            TextImageRelation = TextImageRelation.ImageAboveText,
            TextAlign = ContentAlignment.BottomCenter,
            ImageAlign = ContentAlignment.TopCenter,
            MinimumSize = new Size(64, 86),
            MaximumSize = new Size(110, 86),
            AutoSize = true,
            Margin = new Padding(1)
        })
        {
        }

        private CheckBox Box { get { return (CheckBox)Control; } }

        public Image Image
        {
            get { return Box.Image; }
            set { Box.Image = value; }
        }

        public bool Checked
        {
            get { return Box.Checked; }
            set { Box.Checked = value; }
        }

        /// <summary>
        /// A click toggles Checked before Click is raised.
        /// </summary>
        public bool AutoCheckOnClick { get; set; }

        /// <summary>
        /// The button is raised as Click even when it has sub items.
        /// </summary>
        public bool SplitButton { get; set; }

        protected override void OnClick(EventArgs e)
        {
            if (AutoCheckOnClick)
                Checked = !Checked;
            if (SubItems.Count > 0)
            {
                ShowDropDown();
                if (!SplitButton)
                    return;
            }
            base.OnClick(e);
        }

        /// <summary>
        /// Shows the sub items' controls, stacked, in a tool window below the button; a second
        /// click closes it.
        /// </summary>
        private void ShowDropDown()
        {
            if (_dropDown != null && !_dropDown.IsDisposed)
            {
                _dropDown.Close();
                return;
            }
            var panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(4)
            };
            foreach (var item in SubItems)
                panel.Controls.Add(item.Control);
            _dropDown = new Form
            {
                Text = Box.Text,
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Location = Control.PointToScreen(new Point(0, Control.Height))
            };
            _dropDown.Controls.Add(panel);
            // The sub items' controls are taken back so the next drop-down can show them again.
            _dropDown.FormClosing += (s, e) => panel.Controls.Clear();
            _dropDown.Show(Control.FindForm());
        }
    }
}
