namespace Rendering
{
    using System.Drawing;

    /// <summary>
    /// A drawing target for overlays. State setters apply to the draw calls that follow; sizes and
    /// positions are in the target's pixels.
    /// </summary>
    public interface IRenderer
    {
        /// <summary> Sets how later draws combine with what is already drawn. </summary>
        BlendMode Blending { set; }

        /// <summary> Sets the factors that multiply the width and height of later draws about
        /// their anchor point (the position the draw call is given). </summary>
        SizeF Scaling { set; }

        /// <summary> Sets the rotation in degrees of later draws about their anchor point. </summary>
        float Rotation { set; }

        /// <summary> Sets the opacity of later draws, 0..1; the alpha of Color is not used. </summary>
        float Alpha { set; }

        /// <summary> Sets the colour of later draws. </summary>
        Color Color { set; }

        /// <summary> Sets the width in pixels of later lines and outlines. </summary>
        float LineWidth { set; }

        /// <summary> Loads a font this and every other renderer can draw with. </summary>
        /// <param name="name"> The font family name. </param>
        /// <param name="size"> The size in points. </param>
        /// <param name="style"> The style. </param>
        IFont LoadFont(string name, float size, FontStyle style);

        /// <summary> Measures the size of text drawn with the font. </summary>
        SizeF MeasureString(string text, IFont font);

        /// <summary> Draws text with its top left corner at x, y. </summary>
        void DrawText(string text, float x, float y, IFont font);

        /// <summary> Draws the outline of a rectangle. </summary>
        void DrawRectangle(RectangleF rect);

        /// <summary> Fills a rectangle. </summary>
        void DrawFilledRectangle(float x, float y, float w, float h);

        /// <summary> Draws a line from x0, y0 to x1, y1. </summary>
        void DrawLine(float x0, float y0, float x1, float y1);

        /// <summary> Draws a line from p0 to p1. </summary>
        void DrawLine(PointF p0, PointF p1);

        /// <summary> Fills the oval that fits in the rectangle x, y, w, h. </summary>
        void DrawOval(float x, float y, float w, float h);
    }
}
