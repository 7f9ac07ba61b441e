using System.Windows.Forms;
using PluginInterface;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item with an editable combo box below its caption.
    /// </summary>
    public class MenuComboBox : MenuCaptionItem, IMenuComboBox
    {
        public MenuComboBox() : base(new ComboBox { Width = 120 })
        {
        }
    }
}
