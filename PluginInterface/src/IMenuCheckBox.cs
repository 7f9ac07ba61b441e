namespace PluginInterface
{
    /// <summary> A menu item with a check box. </summary>
    public interface IMenuCheckBox
    {
    }
}
