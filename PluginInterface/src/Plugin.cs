namespace PluginInterface
{
    using System.Drawing;

    /// <summary> Base of the plugins. </summary>
    public abstract class Plugin : IPlugin
    {
        /// <summary> Constructor. </summary>
        /// <param name="context"> The program the plugin works in. </param>
        protected Plugin(IPluginContext context)
        {
            Context = context;
        }

        /// <summary> Gets the program the plugin works in. </summary>
        public IPluginContext Context { get; private set; }

        /// <summary> Called once after the plugins are created. </summary>
        public abstract void OnLoad();

        /// <summary> Called once when the program closes. </summary>
        public abstract void OnClose();

        /// <summary> Called after OnLoad and when the user picks a language. </summary>
        /// <param name="lang"> The language. </param>
        public abstract void SetLanguage(string lang);

        /// <summary> Gets a value indicating whether the plugin draws onto saved images. </summary>
        public abstract bool HasOverlay { get; }

        /// <summary> Draws the plugin's overlay onto a saved image. </summary>
        /// <param name="image"> The image. </param>
        public abstract void RenderOverlay(Bitmap image);
    }
}
