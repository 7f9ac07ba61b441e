namespace PluginInterface
{
    /// <summary> A menu item that lays out other menu items. </summary>
    public interface IMenuContainer
    {
        /// <summary> Sets a value indicating whether the items are stacked vertically. </summary>
        bool VerticalLayout { set; }

        /// <summary> Sets a value indicating whether the items are centred. </summary>
        bool CenterAlignmentEnabled { set; }

        /// <summary> Adds a menu item, e.g. an IMenuLabel. </summary>
        /// <param name="item"> The item. </param>
        void AddItem(object item);
    }
}
