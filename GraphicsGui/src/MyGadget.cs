namespace GraphicsGui
{
    using Rendering;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary> Base of the overlay controls: a box of a given size that paints itself onto a
    /// renderer in its own coordinates (0, 0 is its top left corner). </summary>
    public abstract class MyGadget
    {
        /// <summary> The background fill, drawn under the gadget's content. </summary>
        private static readonly Color BackgroundColor = Color.FromArgb(128, 64, 64, 64);

        /// <summary> Constructor. </summary>
        /// <param name="text"> The text. </param>
        protected MyGadget(string text)
        {
            Text = text;
            Font = new Font("Arial", 12);
            Color = Color.White;
            Alpha = 1;
            BorderColor = Color.Transparent;
        }

        /// <summary> Gets or sets the size. </summary>
        public Size Size { get; set; }

        /// <summary> Gets or sets the text. </summary>
        public string Text { get; set; }

        /// <summary> Gets or sets the font. </summary>
        public virtual Font Font { get; set; }

        /// <summary> Gets or sets an object whose ToString() replaces Text on every paint, if not null. </summary>
        public object DataSource { get; set; }

        /// <summary> Gets or sets the space between the edges and the content. </summary>
        public Padding Padding { get; set; }

        /// <summary> Gets or sets the text colour. </summary>
        public Color Color { get; set; }

        /// <summary> Gets or sets the opacity of the gadget, 0..1. </summary>
        public float Alpha { get; set; }

        /// <summary> Gets or sets the border colour; its alpha scales the border's opacity. </summary>
        public Color BorderColor { get; set; }

        /// <summary> Gets or sets a value indicating whether the gadget has the keyboard focus. </summary>
        public virtual bool Focus { get; set; }

        /// <summary> Handles a key press; does nothing unless overridden. </summary>
        /// <param name="e"> The key event. </param>
        public virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        /// <summary> Handles a mouse click; does nothing unless overridden. </summary>
        /// <param name="e"> The mouse event. </param>
        public virtual void OnMouseClick(MouseEventArgs e)
        {
        }

        /// <summary> Paints the gadget. </summary>
        /// <param name="renderer"> The renderer. </param>
        public abstract void OnPaint(IRenderer renderer);

        /// <summary> Drops what was made for a renderer (fonts) and makes it again for this one. </summary>
        /// <param name="renderer"> The renderer. </param>
        public abstract void Reset(IRenderer renderer);

        /// <summary> Fills the gadget's area and draws its border in BorderColor. </summary>
        /// <param name="g"> The gadget. </param>
        /// <param name="r"> The renderer. </param>
        protected static void DrawGadgetBackground(MyGadget g, IRenderer r)
        {
            r.Scaling = new SizeF(1, 1);
            r.Rotation = 0;
            r.LineWidth = 1;

            r.Color = BackgroundColor;
            r.Alpha = BackgroundColor.A / 255f * g.Alpha;
            r.DrawFilledRectangle(0, 0, g.Size.Width, g.Size.Height);

            r.Color = g.BorderColor;
            r.Alpha = g.BorderColor.A / 255f * g.Alpha;
            r.DrawRectangle(new RectangleF(0, 0, g.Size.Width - 1, g.Size.Height - 1));
        }
    }
}
