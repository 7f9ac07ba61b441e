using System.Windows.Forms;
using PluginInterface;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item with a text box below its caption.
    /// </summary>
    public class MenuTextBox : MenuCaptionItem, IMenuTextBox
    {
        public MenuTextBox() : base(new TextBox { Width = 120 })
        {
        }
    }
}
