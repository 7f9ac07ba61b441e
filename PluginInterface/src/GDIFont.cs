namespace PluginInterface
{
    using System.Drawing;
    using Rendering;

    /// <summary> A font loaded by the GDIRenderer. </summary>
    internal class GDIFont : IFont
    {
        /// <summary> Constructor. </summary>
        /// <param name="font"> The font. </param>
        public GDIFont(Font font)
        {
            Font = font;
        }

        /// <summary> Gets the font. </summary>
        public Font Font { get; private set; }

        /// <summary> Gets the font family name. </summary>
        public string Name
        {
            get { return Font.Name; }
        }

        /// <summary> Gets the size in points. </summary>
        public float Size
        {
            get { return Font.Size; }
        }

        /// <summary> Gets the style. </summary>
        public FontStyle Style
        {
            get { return Font.Style; }
        }
    }
}
