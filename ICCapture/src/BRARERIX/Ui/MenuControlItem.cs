using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item that shows any control, e.g. a property row in a drop-down page.
    /// </summary>
    public class MenuControlItem : BaseItem
    {
        public MenuControlItem(Control control) : base(control)
        {
        }
    }
}
