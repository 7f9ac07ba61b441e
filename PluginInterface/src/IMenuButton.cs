namespace PluginInterface
{
    using System;
    using System.Drawing;

    /// <summary> A button in the program's menu. </summary>
    public interface IMenuButton
    {
        /// <summary> Sets the image. </summary>
        Image Image { set; }

        /// <summary> Gets or sets a value indicating whether the button is checked. </summary>
        bool Checked { get; set; }

        /// <summary> Sets a value indicating whether a click toggles Checked before Click is raised. </summary>
        bool AutoCheckOnClick { set; }

        /// <summary> Gets or sets a value indicating whether the button can be used. </summary>
        bool Enabled { get; set; }

        /// <summary> Raised when the button is clicked; the sender is the button. </summary>
        event EventHandler Click;
    }
}
