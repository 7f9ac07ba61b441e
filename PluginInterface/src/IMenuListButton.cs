namespace PluginInterface
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary> A menu button that lets the user pick one of a list of items. </summary>
    public interface IMenuListButton
    {
        /// <summary> Sets the image. </summary>
        Image Image { set; }

        /// <summary> Gets the items. </summary>
        ComboBox.ObjectCollection Items { get; }

        /// <summary> Gets or sets the index of the selected item; -1 if none. </summary>
        int SelectedIndex { get; set; }

        /// <summary> Gets or sets the selected item. </summary>
        object SelectedItem { get; set; }

        /// <summary> Sets a value indicating whether the button can be used. </summary>
        bool Enabled { set; }

        /// <summary> Raised when the selection changes. </summary>
        event EventHandler SelectedIndexChanged;
    }
}
