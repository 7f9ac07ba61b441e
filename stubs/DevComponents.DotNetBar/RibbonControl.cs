// Stand-in for DevComponents.DotNetBar (the ribbon UI library, which cannot be had here):
// RibbonControl, the ribbon, shown as a tab control with one page per ribbon tab.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// The ribbon: a tab control whose pages are RibbonTabItems.
    /// </summary>
    public class RibbonControl : TabControl
    {
        public RibbonControl()
        {
            Dock = DockStyle.Top;
            Height = 165;
        }
    }
}
