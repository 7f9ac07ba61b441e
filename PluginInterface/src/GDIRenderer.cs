namespace PluginInterface
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using Rendering;

    /// <summary>
    /// Draws onto a bitmap with System.Drawing, e.g. the overlays of saved images. Each draw is
    /// scaled and rotated about its anchor point (its x, y or first point). GDI+ only draws over
    /// the target, so Additive blending is drawn as Normal.
    /// </summary>
    public class GDIRenderer : IRenderer, IDisposable
    {
        /// <summary> The graphics of the bitmap. </summary>
        private readonly Graphics _graphics;
        /// <summary> The text layout, the same for measuring and drawing. </summary>
        private readonly StringFormat _format;
        /// <summary> The fonts made for fonts that other renderers loaded. </summary>
        private readonly Dictionary<IFont, Font> _foreignFonts = new Dictionary<IFont, Font>();

        private Color _color = Color.White;
        private float _alpha = 1;
        private float _lineWidth = 1;
        private SizeF _scaling = new SizeF(1, 1);
        private float _rotation;

        /// <summary> Constructor. </summary>
        /// <param name="bitmap"> The bitmap to draw onto; it must not have an indexed pixel format. </param>
        public GDIRenderer(Bitmap bitmap)
        {
            _graphics = Graphics.FromImage(bitmap);
            _graphics.SmoothingMode = SmoothingMode.AntiAlias;
            _graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            _format = (StringFormat)StringFormat.GenericTypographic.Clone();
            _format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
        }

        /// <summary> Sets the blend mode; GDI+ draws every mode as Normal. </summary>
        public BlendMode Blending
        {
            set { }
        }

        /// <summary> Sets the factors that multiply the width and height of later draws. </summary>
        public SizeF Scaling
        {
            set { _scaling = value; }
        }

        /// <summary> Sets the rotation in degrees of later draws. </summary>
        public float Rotation
        {
            set { _rotation = value; }
        }

        /// <summary> Sets the opacity of later draws, 0..1. </summary>
        public float Alpha
        {
            set { _alpha = value; }
        }

        /// <summary> Sets the colour of later draws; its alpha is not used. </summary>
        public Color Color
        {
            set { _color = value; }
        }

        /// <summary> Sets the width in pixels of later lines and outlines. </summary>
        public float LineWidth
        {
            set { _lineWidth = value; }
        }

        /// <summary> Loads a font. </summary>
        public IFont LoadFont(string name, float size, FontStyle style)
        {
            return new GDIFont(new Font(name, size, style));
        }

        /// <summary> Measures the size of text drawn with the font, before scaling. </summary>
        public SizeF MeasureString(string text, IFont font)
        {
            return _graphics.MeasureString(text, GetFont(font), PointF.Empty, _format);
        }

        /// <summary> Draws text with its top left corner at x, y. </summary>
        public void DrawText(string text, float x, float y, IFont font)
        {
            using (var brush = new SolidBrush(CurrentColor))
            using (var transform = PlaceAt(x, y))
            {
                _graphics.Transform = transform;
                _graphics.DrawString(text, GetFont(font), brush, 0, 0, _format);
                _graphics.ResetTransform();
            }
        }

        /// <summary> Draws the outline of a rectangle. </summary>
        public void DrawRectangle(RectangleF rect)
        {
            using (var pen = new Pen(CurrentColor, _lineWidth))
            {
                _graphics.DrawPolygon(pen, Corners(rect.X, rect.Y, rect.Width, rect.Height));
            }
        }

        /// <summary> Fills a rectangle. </summary>
        public void DrawFilledRectangle(float x, float y, float w, float h)
        {
            using (var brush = new SolidBrush(CurrentColor))
            {
                _graphics.FillPolygon(brush, Corners(x, y, w, h));
            }
        }

        /// <summary> Draws a line from x0, y0 to x1, y1. </summary>
        public void DrawLine(float x0, float y0, float x1, float y1)
        {
            var points = new[] { new PointF(0, 0), new PointF(x1 - x0, y1 - y0) };
            using (var transform = PlaceAt(x0, y0))
            using (var pen = new Pen(CurrentColor, _lineWidth))
            {
                transform.TransformPoints(points);
                _graphics.DrawLine(pen, points[0], points[1]);
            }
        }

        /// <summary> Draws a line from p0 to p1. </summary>
        public void DrawLine(PointF p0, PointF p1)
        {
            DrawLine(p0.X, p0.Y, p1.X, p1.Y);
        }

        /// <summary> Fills the oval that fits in the rectangle x, y, w, h. </summary>
        public void DrawOval(float x, float y, float w, float h)
        {
            using (var path = new GraphicsPath())
            using (var transform = PlaceAt(x, y))
            using (var brush = new SolidBrush(CurrentColor))
            {
                path.AddEllipse(0, 0, w, h);
                path.Transform(transform);
                _graphics.FillPath(brush, path);
            }
        }

        /// <summary> Releases the graphics and the fonts made for other renderers' fonts. </summary>
        public void Dispose()
        {
            foreach (var font in _foreignFonts.Values)
            {
                font.Dispose();
            }
            _foreignFonts.Clear();
            _graphics.Dispose();
            _format.Dispose();
        }

        /// <summary> Gets the colour with the current alpha. </summary>
        private Color CurrentColor
        {
            get
            {
                int a = (int)Math.Round(Math.Max(0, Math.Min(1, _alpha)) * 255);
                return Color.FromArgb(a, _color.R, _color.G, _color.B);
            }
        }

        /// <summary> Gets the transform that scales and rotates a draw about x, y and moves it there. </summary>
        private Matrix PlaceAt(float x, float y)
        {
            var transform = new Matrix();
            transform.Translate(x, y);
            transform.Rotate(_rotation);
            transform.Scale(_scaling.Width, _scaling.Height);
            return transform;
        }

        /// <summary> Gets the placed corners of the rectangle x, y, w, h. </summary>
        private PointF[] Corners(float x, float y, float w, float h)
        {
            var points = new[] { new PointF(0, 0), new PointF(w, 0), new PointF(w, h), new PointF(0, h) };
            using (var transform = PlaceAt(x, y))
            {
                transform.TransformPoints(points);
            }
            return points;
        }

        /// <summary> Gets the System.Drawing font of a font of this or another renderer. </summary>
        private Font GetFont(IFont font)
        {
            var gdiFont = font as GDIFont;
            if (gdiFont != null)
            {
                return gdiFont.Font;
            }

            Font result;
            if (!_foreignFonts.TryGetValue(font, out result))
            {
                result = new Font(font.Name, font.Size, font.Style);
                _foreignFonts[font] = result;
            }
            return result;
        }
    }
}
