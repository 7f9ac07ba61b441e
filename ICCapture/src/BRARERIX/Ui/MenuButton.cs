using DevComponents.DotNetBar;
using PluginInterface;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon button that plugins and the controller can use through IMenuButton.
    /// </summary>
    public class MenuButton : ButtonItem, IMenuButton
    {
    }
}
