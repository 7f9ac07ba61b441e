// Stand-in for DevComponents.DotNetBar (the ribbon UI library, which cannot be had here):
// RibbonTabItem, one ribbon tab, shown as a tab page that holds the tab's RibbonPanel.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// A ribbon tab; its groups are in its Panel.
    /// </summary>
    public class RibbonTabItem : TabPage
    {
        private RibbonPanel _panel;

        public RibbonPanel Panel
        {
            get { return _panel; }
            set
            {
                if (_panel != null)
                    Controls.Remove(_panel);
                _panel = value;
                _panel.Dock = DockStyle.Fill;
                Controls.Add(_panel);
            }
        }
    }
}
