using System.Windows.Forms;
using DevComponents.DotNetBar;
using PluginInterface;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A text in the ribbon.
    /// </summary>
    public class MenuLabel : BaseItem, IMenuLabel
    {
        public MenuLabel() : base(new Label { AutoSize = true })
        {
        }
    }
}
