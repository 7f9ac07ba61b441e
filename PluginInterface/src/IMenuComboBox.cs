namespace PluginInterface
{
    /// <summary> A menu item with a combo box. </summary>
    public interface IMenuComboBox
    {
    }
}
