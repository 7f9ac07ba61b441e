using System.Windows.Forms;
using DevComponents.DotNetBar;
using PluginInterface;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item with a check box; Text is the check box's text.
    /// </summary>
    public class MenuCheckBox : BaseItem, IMenuCheckBox
    {
        public MenuCheckBox() : base(new CheckBox { AutoSize = true })
        {
        }
    }
}
