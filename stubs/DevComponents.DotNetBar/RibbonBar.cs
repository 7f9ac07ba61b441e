// Stand-in for DevComponents.DotNetBar (the ribbon UI library, which cannot be had here):
// RibbonBar, a group of a ribbon tab, shown as a row of item controls above the group's title.
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// A group of ribbon items with its title (Text) below them.
    /// </summary>
    public class RibbonBar : FlowLayoutPanel
    {
        private readonly Label _title = new Label
        {
            AutoSize = true,
            ForeColor = SystemColors.GrayText,
            Anchor = AnchorStyles.None
        };

        public RibbonBar()
        {
            FlowDirection = FlowDirection.TopDown;
            WrapContents = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BorderStyle = BorderStyle.FixedSingle;
            Margin = new Padding(2);
            // Items stack in columns of ItemsHeight: a button takes a column, two lists share one.
            var row = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                MinimumSize = new Size(40, ItemsHeight),
                MaximumSize = new Size(0, ItemsHeight),
                Margin = new Padding(0)
            };
            Controls.Add(row);
            Controls.Add(_title);
            Items = new SubItemsCollection(row);
        }

        private const int ItemsHeight = 92;

        public SubItemsCollection Items { get; private set; }

        public override string Text
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }
    }
}
