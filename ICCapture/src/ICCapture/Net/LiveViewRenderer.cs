using System;
using System.Drawing;
using PluginInterface;
using Rendering;

namespace ICCapture.Net
{
    /// <summary>
    /// The renderer of the live view's overlay pass: draws in window coordinates onto the live
    /// view's paint buffer. It passes every call to a GDIRenderer over that buffer, but is not one
    /// itself, because plugins take a GDIRenderer for a saved image in data coordinates.
    /// </summary>
    public class LiveViewRenderer : IRenderer, IDisposable
    {
        private readonly GDIRenderer _renderer;

        public LiveViewRenderer(Bitmap buffer)
        {
            _renderer = new GDIRenderer(buffer);
        }

        public BlendMode Blending { set { _renderer.Blending = value; } }
        public SizeF Scaling { set { _renderer.Scaling = value; } }
        public float Rotation { set { _renderer.Rotation = value; } }
        public float Alpha { set { _renderer.Alpha = value; } }
        public Color Color { set { _renderer.Color = value; } }
        public float LineWidth { set { _renderer.LineWidth = value; } }

        public IFont LoadFont(string name, float size, FontStyle style)
        {
            return _renderer.LoadFont(name, size, style);
        }

        public SizeF MeasureString(string text, IFont font)
        {
            return _renderer.MeasureString(text, font);
        }

        public void DrawText(string text, float x, float y, IFont font)
        {
            _renderer.DrawText(text, x, y, font);
        }

        public void DrawRectangle(RectangleF rect)
        {
            _renderer.DrawRectangle(rect);
        }

        public void DrawFilledRectangle(float x, float y, float w, float h)
        {
            _renderer.DrawFilledRectangle(x, y, w, h);
        }

        public void DrawLine(float x0, float y0, float x1, float y1)
        {
            _renderer.DrawLine(x0, y0, x1, y1);
        }

        public void DrawLine(PointF p0, PointF p1)
        {
            _renderer.DrawLine(p0, p1);
        }

        public void DrawOval(float x, float y, float w, float h)
        {
            _renderer.DrawOval(x, y, w, h);
        }

        public void Dispose()
        {
            _renderer.Dispose();
        }
    }
}
