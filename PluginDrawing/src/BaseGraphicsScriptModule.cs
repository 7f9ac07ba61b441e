using System.Diagnostics;
using System.Drawing;

using BRARERIX.Image;
using PluginInterface;

namespace PluginDrawing
{
    /// <summary>
    /// Drawing API of the scripts. The host sets the renderer of each pass (the live view's, or
    /// a GDIRenderer over a saved image), the mouse and key state from the live view and the
    /// newest frame; the subclass implements the script functions on top of them.
    /// </summary>
    internal abstract class BaseGraphicsScriptModule : BaseScriptModule
    {
        /// <summary>
        /// The renderer of the current pass.
        /// </summary>
        public Rendering.IRenderer Renderer { get; set; }

        /// <summary>
        /// The program, for the mapping between live view window points and data points.
        /// </summary>
        public IPluginContext Context { get; set; }

        /// <summary>
        /// True while the pass draws onto a saved image; those are drawn in data coordinates.
        /// </summary>
        protected bool IsGDI
        {
            get { return Renderer is GDIRenderer; }
        }

        /// <summary>
        /// Pressed live view mouse buttons: 0x01 left, 0x02 right, 0x04 middle.
        /// </summary>
        internal int _MouseDown;

        /// <summary>
        /// Last live view mouse position in window coordinates.
        /// </summary>
        internal float _MouseX;
        internal float _MouseY;

        /// <summary>
        /// Pressed keys, indexed by key code.
        /// </summary>
        internal bool[] _KeyStates = new bool[256];

        /// <summary>
        /// Called first in the drawing calls, which are only valid during a pass.
        /// </summary>
        protected void DebugRender()
        {
            Debug.Assert(Renderer != null, "script drawing call outside a render pass");
        }

        /// <summary>
        /// Starts a pass: every pass begins in white, opaque, unscaled, unrotated, with 1 pixel
        /// lines, whatever the previous pass set.
        /// </summary>
        public virtual void BeginRender()
        {
            Renderer.Color = Color.White;
            Renderer.Alpha = 1;
            Renderer.Scaling = new SizeF(1, 1);
            Renderer.Rotation = 0;
            Renderer.LineWidth = 1;
        }

        /// <summary>
        /// Hands over the newest frame, read by ReadPixel.
        /// </summary>
        public abstract void UpdateImageData(ImageData data);

        public abstract void SetOverlayEnabled(bool enabled);
        public abstract bool MouseDown(int button);
        public abstract float MouseX();
        public abstract float MouseY();
        public abstract bool KeyDown(int key);
        public abstract void DrawRectangle(float x0, float y0, float w, float h);
        public abstract void DrawFilledRectangle(float x0, float y0, float w, float h);
        public abstract void DrawLine(float x0, float y0, float x1, float y1);
        public abstract void DrawFilledCircle(float x0, float y0, float w, float h);
        public abstract void SetColor(int red, int green, int blue);
        public abstract void SetAlpha(float alpha);
        public abstract void SetScale(float scale_x, float scale_y);
        public abstract void SetRotation(float rotation);
        public abstract int GraphicsWidth();
        public abstract int GraphicsHeight();
        public abstract int DataWidth();
        public abstract int DataHeight();
        public abstract string GetExternalValueString(string name);
        public abstract float GetExternalValueNumber(string name);
        public abstract bool GetExternalValueBoolean(string name);
        public abstract void SetLineWidth(float width);
        public abstract float TextWidth(string text);
        public abstract float TextHeight(string text);
        public abstract void SetFont(string name, float size);
        public abstract float RelativeFromAbsoluteX(float value);
        public abstract float RelativeFromAbsoluteY(float value);
        public abstract float AbsoluteToRelativeX(float value);
        public abstract float AbsoluteToRelativeY(float value);
        public abstract void EnabledRelativeCoordinates();
        public abstract bool IsRelativeEnabled();
        public abstract void DisableRelativeCoordinates();
        public abstract void DrawText(string txt, float x, float y);
        public abstract int ReadPixel(int x, int y, int component);
        public abstract void DrawCircle(float x, float y, float w, float h);
    }
}
