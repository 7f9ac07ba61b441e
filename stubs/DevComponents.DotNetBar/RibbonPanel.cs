// Stand-in for DevComponents.DotNetBar (the ribbon UI library, which cannot be had here):
// RibbonPanel, the area of a ribbon tab, shown as a flow layout panel of RibbonBars.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// The area of a ribbon tab; its controls are the tab's RibbonBars, left to right.
    /// </summary>
    public class RibbonPanel : FlowLayoutPanel
    {
        public RibbonPanel()
        {
            WrapContents = false;
            AutoScroll = true;
        }
    }
}
