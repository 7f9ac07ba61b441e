namespace PluginInterface
{
    using System.Drawing;

    /// <summary> What the program asks of a loaded plugin. </summary>
    public interface IPlugin
    {
        /// <summary> Gets a value indicating whether the plugin draws onto saved images. </summary>
        bool HasOverlay { get; }

        /// <summary> Draws the plugin's overlay onto a saved image. </summary>
        /// <param name="image"> The image. </param>
        void RenderOverlay(Bitmap image);
    }
}
