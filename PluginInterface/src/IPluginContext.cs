namespace PluginInterface
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using ImageSource;

    /// <summary> The program as a plugin sees it. </summary>
    public interface IPluginContext
    {
        /// <summary> Raised before the device is switched. </summary>
        event EventHandler DeviceChange;

        /// <summary> Raised after the device was switched. </summary>
        event EventHandler DeviceChanged;

        /// <summary> Raised when the live view draws its overlays. </summary>
        event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;

        /// <summary> Raised when the mouse moves over the live view (window coordinates). </summary>
        event MouseEventHandler MouseMove;

        /// <summary> Raised when a mouse button is pressed over the live view. </summary>
        event MouseEventHandler MouseDown;

        /// <summary> Raised when a mouse button is released over the live view. </summary>
        event MouseEventHandler MouseUp;

        /// <summary> Raised when a key is pressed in the live view. </summary>
        event KeyEventHandler KeyDown;

        /// <summary> Raised when a key is released in the live view. </summary>
        event KeyEventHandler KeyUp;

        /// <summary> Gets the main window. </summary>
        Form MainForm { get; }

        /// <summary> Gets the current device. </summary>
        VideoCaptureDevice Device { get; }

        /// <summary> Gets the folder of the program's settings. </summary>
        string ProgramPath { get; }

        /// <summary> Gets the size of the live view in window pixels. </summary>
        Size LiveViewSize { get; }

        /// <summary> Gets the current frame with the live view's rotation and flips; may be null.
        /// The context owns the bitmap. </summary>
        Bitmap GetTransformedImage();

        /// <summary> Gets a value the program publishes under a name. </summary>
        /// <param name="name"> The name. </param>
        object GetExternalValue(string name);

        /// <summary> Maps a live view window point to an image point. </summary>
        PointF DataPointFromWindowPoint(PointF p);

        /// <summary> Maps an image point to a live view window point. </summary>
        PointF WindowPointFromDataPoint(PointF p);

        /// <summary> Enables or disables a menu tab. </summary>
        void SetMenuEnabled(string tabName, bool enabled);

        /// <summary> Adds a button to a group of a menu tab. </summary>
        IMenuButton AddMenuButton(string tabName, string groupName, string controlName);

        /// <summary> Adds a label to a group of a menu tab. </summary>
        IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName);

        /// <summary> Adds a list button to a group of a menu tab. </summary>
        IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName);

        /// <summary> Adds a container to a group of a menu tab; may return null. </summary>
        IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName);
    }
}
