using System.Windows.Forms;
using DevComponents.DotNetBar;
using PluginInterface;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item that lays out other items, side by side or stacked.
    /// </summary>
    public class MenuContainer : BaseItem, IMenuContainer
    {
        private bool _center;

        public MenuContainer() : this(new FlowLayoutPanel
        {
            WrapContents = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink
        })
        {
        }

        private MenuContainer(FlowLayoutPanel panel) : base(panel, panel)
        {
        }

        public bool VerticalLayout
        {
            set { ((FlowLayoutPanel)Control).FlowDirection = value ? FlowDirection.TopDown : FlowDirection.LeftToRight; }
        }

        public bool CenterAlignmentEnabled
        {
            set
            {
                _center = value;
                foreach (var item in SubItems)
                    item.Control.Anchor = value ? AnchorStyles.None : AnchorStyles.Left | AnchorStyles.Top;
            }
        }

        /// <summary>
        /// Moves a ribbon item (e.g. an IMenuLabel) into the container; other objects are ignored.
        /// </summary>
        public void AddItem(object item)
        {
            var baseItem = item as BaseItem;
            if (baseItem != null)
            {
                SubItems.Add(baseItem);
                if (_center)
                    baseItem.Control.Anchor = AnchorStyles.None;
            }
        }
    }
}
