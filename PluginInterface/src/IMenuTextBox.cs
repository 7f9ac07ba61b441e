namespace PluginInterface
{
    /// <summary> A menu item with a text box. </summary>
    public interface IMenuTextBox
    {
    }
}
