namespace PluginInterface
{
    using System;
    using Rendering;

    /// <summary> Arguments of the live view's overlay pass. </summary>
    public class RenderOverlayEventArgs : EventArgs
    {
        /// <summary> Constructor. </summary>
        /// <param name="renderer"> The renderer that draws onto the live view. </param>
        public RenderOverlayEventArgs(IRenderer renderer)
        {
            Renderer = renderer;
        }

        /// <summary> Gets the renderer that draws onto the live view. </summary>
        public IRenderer Renderer { get; private set; }
    }
}
