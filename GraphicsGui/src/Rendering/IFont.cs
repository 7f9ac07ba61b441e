namespace Rendering
{
    using System.Drawing;

    /// <summary>
    /// A font loaded by a renderer. It describes itself, so any renderer can draw with a font that
    /// another renderer loaded.
    /// </summary>
    public interface IFont
    {
        /// <summary> Gets the font family name. </summary>
        string Name { get; }

        /// <summary> Gets the size in points. </summary>
        float Size { get; }

        /// <summary> Gets the style. </summary>
        FontStyle Style { get; }
    }
}
