/*
 * Implements the Lua-facing drawing, input and image-query API on top of a renderer and context
 * from the base class. Draw calls share one pattern: DebugRender is called first. If IsGDI is true
 * and overlays are off, the call returns without drawing. Otherwise the coordinates pass through
 * TransformCoordinates before reaching Renderer. The relativeEnabled flag chooses whether script
 * coordinates are data points or window points. ReadPixel reads raw bytes from the ImageData
 * handed over through UpdateImageData. The font cache, current font and default font are static,
 * so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using BRARERIX.Image;
using NLua;
using PluginInterface;

namespace PluginDrawing
{
    internal class GraphicsScriptModule : BaseGraphicsScriptModule
    {
        /// <summary>
        /// Assigned only through UpdateImageData and read by ReadPixel. While it is null, ReadPixel
        /// returns 0.
        /// </summary>
        public ImageData ImageData { get; set; }

        /// <summary>
        /// Declared volatile and read on each draw call. Turning it off suppresses drawing only
        /// when IsGDI is true; other renderers keep drawing.
        /// </summary>
        volatile bool _overlayEnabled = true;
        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Enables or disables overlay rendering in saved images.")]
        public override void SetOverlayEnabled(bool enabled)
        {
            this._overlayEnabled = enabled;
        }

        public override void BeginRender()
        {
            base.BeginRender();
            // Because _defaultFont is static, the first instance to begin rendering loads the
            // font, and later instances reuse it.
            if (_defaultFont == null)
            {
                _defaultFont = Renderer.LoadFont("arial", 12, FontStyle.Regular);
                _currentFont = _defaultFont;
            }
        }

        public override void UpdateImageData(ImageData data)
        {
            this.ImageData = data;
        }

        public override void OnLoad()
        {
        }

        public override void OnClose()
        {
        }

        [ScriptApiFunction()]
        public override bool MouseDown(int button)
        {
            // Script button numbers map onto bits of the _MouseDown mask: 1 to 0x01, 2 to 0x02 and
            // 3 to 0x04. Any other number returns false.
            switch(button)
            {
                case 1: return (_MouseDown & 0x01) != 0;
                case 2: return (_MouseDown & 0x02) != 0;
                case 3: return (_MouseDown & 0x04) != 0;
                default:return false;
            }
        }

        [ScriptApiFunction()]
        public override float MouseX()
        {
            return _MouseX;
        }

        [ScriptApiFunction()]
        public override float MouseY()
        {
            return _MouseY;
        }

        [ScriptApiFunction()]
        public override bool KeyDown(int key)
        {
            // If indexing _KeyStates throws, for any reason, the exception is swallowed and the
            // method returns false.
            try
            {
                return _KeyStates[key];
            }
            catch
            {
            }
            return false;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Draw a filled rectangle.")]
        public override void DrawRectangle(float x0, float y0, float w, float h)
        {
            // DebugRender runs before the overlay check, so it is called even when nothing ends up
            // being drawn.
            DebugRender();
            if (this.IsGDI && !_overlayEnabled)
            {
                // do not render to saved output.
                return;
            }

            // The far corner is computed before transforming, so both corners are mapped. Width
            // and height are then taken in the target space, which stays correct if the transform
            // scales them.
            float x1 = x0 + w;
            float y1 = y0 + h;
            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            Renderer.DrawRectangle(new RectangleF(x0, y0, x1 - x0, y1 - y0));
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Draw a rectangle outline.")]
        public override void DrawFilledRectangle(float x0, float y0, float w, float h)
        {
            DebugRender();
            if (this.IsGDI && !_overlayEnabled)
            {
                // do not render to saved output.
                return;
            }
            // Both corners are transformed, then 1 is added to each side. With no transform, x0=10
            // and w=5 give x1=15 and a width of 6.
            float x1 = x0 + w;
            float y1 = y0 + h;
            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            Renderer.DrawFilledRectangle(x0, y0, x1 - x0 + 1, y1 - y0 + 1);
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "DrawLine draws a line from x, y to x2, y2 with the current drawing color.")]
        public override void DrawLine(float x0, float y0, float x1, float y1)
        {
            DebugRender();
            if (this.IsGDI && !_overlayEnabled)
            {
                // do not render to saved output.
                return;
            }
            // Both endpoints go through the same transform, so a line keeps to one coordinate
            // space when relative mode is on.
            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            Renderer.DrawLine(x0, y0, x1, y1);
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "DrawFilledCircle draws an filled circle that fits in the rectangular area defined by x, y, w and h parameters.")]
        public override void DrawFilledCircle(float x0, float y0, float w, float h)
        {
            DebugRender();
            if (this.IsGDI && !_overlayEnabled)
            {
                // do not render to saved output.
                return;
            }
            // Like the rectangles, the bounding box is transformed corner by corner, and the
            // result is passed to Renderer.DrawOval as x, y, width and height.
            float x1 = x0 + w;
            float y1 = y0 + h;
            TransformCoordinates(ref x0, ref y0);
            TransformCoordinates(ref x1, ref y1);
            Renderer.DrawOval(x0, y0, x1 - x0, y1 - y0);
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"The SetColor command affects the color of DrawCircle, DrawFilledCircle, DrawRectangle, DrawFilledRectangle, DrawLine and DrawText. 
                                The red, green and blue parameters should be in the range of 0 to 255.")]
        public override void SetColor(int red, int green, int blue)
        {
            DebugRender();
            // Each channel passes through Algorithm.Clip with bounds 0 and 255 first, because
            // Color.FromArgb throws for channel values outside that range.
            red = Algorithm.Clip(red, 0, 255);
            green = Algorithm.Clip(green, 0, 255);
            blue = Algorithm.Clip(blue, 0, 255);
            Renderer.Color = Color.FromArgb(red, green, blue);
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Set current alpha level. 
                                alpha should be in the range 0 to 1.")]
        public override void SetAlpha(float alpha)
        {
            DebugRender();
            // The value is passed through unchanged; nothing here checks that it is between 0 and
            // 1.
            Renderer.Alpha = alpha;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Set current scale. 
                                scale_x and scale_y multiply the width and height of drawing commands where 0.5 will half the size of the drawing and 2.0 is equivalent to doubling the size. ")]
        public override void SetScale(float scale_x, float scale_y)
        {
            DebugRender();
            Renderer.Scaling = new SizeF(scale_x, scale_y);
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Set current rotation. 
                                rotation is given in degrees and should be in the range 0 to 360. ")]
        public override void SetRotation(float rotation)
        {
            DebugRender();
            Renderer.Rotation = rotation;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Get width of current live display view.")]
        public override int GraphicsWidth()
        {
            // Returns the live view size from the context. DataWidth and DataHeight instead return
            // the device's current video format.
            return Context.LiveViewSize.Width;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Get height of current live display view.")]
        public override int GraphicsHeight()
        {
            return Context.LiveViewSize.Height;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Get the width of the current device videoformat.")]
        public override int DataWidth()
        {
            // If Context.Device or its video format cannot be read, the exception is caught and 0
            // is returned, so scripts see 0 instead of an error.
            try
            {
                var size = Context.Device.VideoFormatCurrent;
                return size.Width;
            }
            catch 
            {
                return 0;
            }
        }
        [ScriptApiFunction()]
        public override string GetExternalValueString(string name)
        {
            try
            {
                // If the lookup throws, or returns null so that ToString throws, an empty string
                // is returned.
                return Context.GetExternalValue(name).ToString();
            }
            catch 
            {
            }
            return string.Empty;
        }

        [ScriptApiFunction()]
        public override float GetExternalValueNumber(string name)
        {
            try
            {
                // Values that Convert.ToSingle cannot convert fall through to 0. The boolean
                // version below falls back to false in the same way.
                return Convert.ToSingle(Context.GetExternalValue(name));
            }
            catch
            {
            }
            return 0;
        }

        [ScriptApiFunction()]
        public override bool GetExternalValueBoolean(string name)
        {
            try
            {
                return Convert.ToBoolean(Context.GetExternalValue(name));
            }
            catch
            {
            }
            return false;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Get the height of the current device videoformat.")]
        public override int DataHeight()
        {
            try
            {
                var size = Context.Device.VideoFormatCurrent;
                return size.Height;
            }
            catch
            {
                return 0;
            }
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Sets pixel width of lines drawn with the DrawLine command ")]
        public override void SetLineWidth(float width)
        {
            DebugRender();
            Renderer.LineWidth = width;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Get width of text. 
                                This command is useful for calculating horizontal alignment of text when using the DrawText command.")]
        public override float TextWidth(string text)
        {
            DebugRender();
            // If SetFont has not set a font, the default font loaded in BeginRender is used, so
            // measurements match what DrawText would draw.
            Rendering.IFont font = _currentFont != null ? _currentFont : _defaultFont;
            return Renderer.MeasureString(text, font).Width;
        }
        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Get height of text. 
                                This command is useful for calculating vertical alignment of text when using the DrawText command.")]
        public override float TextHeight(string text)
        {
            DebugRender();
            Rendering.IFont font = _currentFont != null ? _currentFont : _defaultFont;
            return Renderer.MeasureString(text, font).Height;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Set current ttf font. 
                                In order to DrawText in fonts other than the default system font use the SetFont.")]
        public override void SetFont(string name, float size)
        {
            DebugRender();
            // The cache key joins the name and the size as text, so "arial" at size 12 is stored
            // as "arial12".
            string key = name + size;
            if (!_fonts.ContainsKey(key))
            {
                try
                {
                    _fonts[key] = Renderer.LoadFont(name, size, FontStyle.Regular);
                }
                catch
                {
                    // A font that fails to load is cached as the default font, so later calls with
                    // the same key do not try to load it again.
                    _fonts[key] = _defaultFont;
                }
            }
            _currentFont = _fonts[key];
        }

        [ScriptApiFunction()]
        public override float RelativeFromAbsoluteX(float value)
        {
            // Only one axis is converted. The other coordinate is passed as 0 and its result is
            // ignored.
            return this.Context.DataPointFromWindowPoint(new PointF(value, 0)).X;
        }
        [ScriptApiFunction()]
        public override float RelativeFromAbsoluteY(float value)
        {
            DebugRender();
            return this.Context.DataPointFromWindowPoint(new PointF(0, value)).Y;
        }

        [ScriptApiFunction()]
        public override float AbsoluteToRelativeX(float value)
        {
            DebugRender();
            // With GDI the value is returned as is; otherwise it is mapped from a data point to a
            // window point.
            if(IsGDI) return value;
            return this.Context.WindowPointFromDataPoint(new PointF(value, 0)).X;
        }
        [ScriptApiFunction()]
        public override float AbsoluteToRelativeY(float value)
        {
            DebugRender();
            if (IsGDI) return value;
            return this.Context.WindowPointFromDataPoint(new PointF(0, value)).Y;
        }
        /// <summary>
        /// Per-instance flag, read by TransformCoordinates and DrawCircle. Scripts set it through
        /// the two methods next to it.
        /// </summary>
        bool relativeEnabled = false;
        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Enables automatic coordinate transform from window points to data points.")]
        public override void EnabledRelativeCoordinates()
        {
            relativeEnabled = true;
        }
        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Returns true if relative coordinate system is active.")]
        public override bool IsRelativeEnabled()
        {
            return relativeEnabled;
        }
        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = "Disables automatic coordinate transform from window points to data points.")]
        public override void DisableRelativeCoordinates()
        {
            relativeEnabled = false;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Draw text. 
                                DrawText prints strings at position x,@y of the graphics display usingthe current image font specified by the SetFont command.")]
        public override void DrawText(string txt, float x, float y)
        {
            DebugRender();
            if (this.IsGDI && !_overlayEnabled)
            {
                // do not render to saved output.
                return;
            }
            TransformCoordinates(ref x, ref y);
            // Uses the same font fallback as TextWidth and TextHeight.
            Renderer.DrawText(txt, x, y, _currentFont != null ? _currentFont : _defaultFont);
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Reads a color value from the last captured image. 
                                The returned value contains the intensity of the stecified rgb-color component. 
                                The pixelformat is always RGB24")]
        public override unsafe int ReadPixel(int x, int y, int component)
        {
            try
            {
                if (ImageData != null)
                {
                    // Out-of-range component numbers are clamped to 0..2 instead of rejected.
                    if (component < 0) component = 0;
                    if (component > 2) component = 2;

                    IntPtr scan0 = ImageData.Scan0;
                    byte* ptr = (byte*)scan0.ToPointer();
                    int height = ImageData.Height;
                    int width = ImageData.Width;
                    int stride = ImageData.Stride;

                    // Coordinates outside the image return -1, which no branch can return for an
                    // in-range pixel.
                    if (x < 0 || x >= width) return -1;
                    if (y < 0 || y >= height) return -1;

                    switch (ImageData.Type)
                    {
                        case ImageType.RGB24:
                            // RGB24 and Y800 rows are read top-down. RGB32, RGB64 and Y16 are
                            // indexed from the bottom row with height - y - 1, because those
                            // buffers are stored bottom-up.
                            ptr += stride * y + 3 * x;
                            return ptr[component];
                        case ImageType.RGB32:
                            ptr += stride * (height - y - 1) + 4 * x;
                            return ptr[component];
                        case ImageType.RGB64:
                            {
                                ptr += stride * (height - y - 1) + 8 * x;
                                ushort* samples = (ushort*)ptr;
                                // 16-bit samples are divided by 256 to fit 0..255, so 65535
                                // becomes 255 and 255 becomes 0.
                                return samples[component] / 256;
                            }
                        case ImageType.Y800:
                            ptr += stride * y + x;
                            // Y800 has one byte per pixel, so the component argument has no
                            // effect.
                            return (*ptr);
                        case ImageType.Y16:
                            {
                                ptr += stride * (height - y - 1) + 2 * x;
                                ushort* sample = (ushort*)ptr;
                                return (*sample) / 256;
                            }
                    }
                }
            }
            catch
            {
                // Any exception while reading returns 0, which cannot be told apart from a black
                // sample.
                return 0;
            }

            // Reached when ImageData is null or the image type matches none of the cases above.
            return 0;
        }

        [ScriptApiFunction()]
        [ScriptApiDescAttribute(Text = @"Draw an circle. 
                                DrawCircle draws an oval that fits in the rectangular area defined by x, y, w and h parameters.")]
        public override void DrawCircle(float x, float y, float w, float h)
        {
            DebugRender();
            if (this.IsGDI && !_overlayEnabled)
            {
                // do not render to saved output.
                return;
            }
            // d is the diagonal of the w by h box, so the circle drawn is centred on the box with
            // radius d/2 whatever the box's proportions. For w=30 and h=40, d is 50.
            float d = (float)Math.Sqrt((w * w + h * h));

            PointF center = new PointF(x + w / 2,
                      y + h / 2);

            float left = center.X - d / 2;
            float top = center.Y - d / 2;
            float right = center.X + d / 2;
            float bottom = center.Y + d / 2;
            float dw = (right - left) * 0.5f;
            float dh = (bottom - top) * 0.5f;
            // The segment count is the sum of the two radii, at least 12, with the low two bits
            // cleared so it is a multiple of 4. For w=30 and h=40: 25+25=50, kept at 50, then
            // cleared to 48 segments of 7.5 degrees each.
            int steps = (int)( Math.Abs(dw) + Math.Abs(dh));
            steps = Math.Max(12, steps);
            steps = steps & ~0x3;

            // Moves left and top from the bounding box corner to the centre, which the loop uses
            // as the circle's origin.
            left += dw;
            top += dh;

            for (int i = 0; i < steps; ++i)
            {
                // 0.017453292 is pi/180 and converts degrees to radians. The negative angles,
                // together with subtracting the sine, set the direction in which the points are
                // traced.
                float angle0 = -i * 360f / (steps) * 0.017453292f;
                float angle1 = -(i + 1) * 360f / (steps) * 0.017453292f;
                PointF p0 = new PointF(left + (float)Math.Cos(angle0) * dw,
                                             top - (float)Math.Sin(angle0) * dh);
                PointF p1 = new PointF(left + (float)Math.Cos(angle1) * dw,
                                             top - (float)Math.Sin(angle1) * dh);
                // Unlike TransformCoordinates, each endpoint is converted here for both renderers.
                // With GDI, window points become data points unless relative mode is on. With
                // other renderers, data points become window points only when relative mode is on.
                if (Renderer is PluginInterface.GDIRenderer)
                {
                    if (!relativeEnabled)
                    {
                        p0 = Context.DataPointFromWindowPoint(p0);
                        p1 = Context.DataPointFromWindowPoint(p1);
                    }
                }
                else
                {
                    if (relativeEnabled)
                    {
                        p0 = Context.WindowPointFromDataPoint(p0);
                        p1 = Context.WindowPointFromDataPoint(p1);
                    }
                }
                Renderer.DrawLine(p0, p1);
            }
        }


        /// <summary>
        /// Changes x and y only for non-GDI renderers with relative mode on, mapping a data point
        /// to a window point. In every other case the values pass through unchanged.
        /// </summary>
        void TransformCoordinates(ref float x, ref float y)
        {
            if (!(Renderer is PluginInterface.GDIRenderer))
            {
                if (relativeEnabled)
                {
                    PointF p = this.Context.WindowPointFromDataPoint(new PointF(x, y));
                    x = p.X;
                    y = p.Y;
                }
            }
        }

        /// <summary>
        /// Static, so every instance shares them. A font set through SetFont in one instance
        /// becomes the current font for all of them.
        /// </summary>
        static Dictionary<string, Rendering.IFont> _fonts = new Dictionary<string, Rendering.IFont>();
        static Rendering.IFont _currentFont = null;
        static Rendering.IFont _defaultFont = null;
    }
}
