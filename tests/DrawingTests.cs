/*
 * Tests the Drawing plugin by running small Lua scripts against a hand-driven fake of the program.
 * Context plays the program: it hands the plugin a status label and raises paint, mouse, key and
 * device events only when a test calls its helper methods. Load creates a plugin for a Context and
 * gives it a script. Live then paints through a LiveRenderer onto a blank bitmap and collects the
 * texts drawn, while Saved asks the plugin to draw onto a blank bitmap of the same size. The
 * assertions read single pixels with Is, or search an area with Any.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ICCapture.Net;
using ImageSource;
using PluginInterface;
using Rendering;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Drawing plugin running Lua scripts over the live view and saved images. In the
    /// "ICCapture" collection because one test uses the main window.
    /// </summary>
    [Collection("ICCapture")]
    public class DrawingTests
    {
        /// <summary> The program as the plugin sees it; the live view shows the image at Zoom, Offset px in. </summary>
        class Context : IPluginContext
        {
            public event EventHandler DeviceChange;
            public event EventHandler DeviceChanged;
            public event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
            /// <summary>
            /// Raised only by Move, Down and Up below, never by the plugin.
            /// </summary>
            public event MouseEventHandler MouseMove, MouseDown, MouseUp;
            public event KeyEventHandler KeyDown, KeyUp;
            /// <summary>
            /// AddMenuLabel returns this one label for every request, so the tests read the
            /// plugin's status, such as the loaded file name or a Lua error, from Status.Text.
            /// </summary>
            public readonly Label Status = new Label();
            public Form MainForm => null;
            public VideoCaptureDevice Device { get; set; }
            public string ProgramPath => Path.GetTempPath();
            /// <summary>
            /// A script's GraphicsWidth() and GraphicsHeight() report this size, 640 and 360, even
            /// though Live paints onto a 100x130 bitmap.
            /// </summary>
            public Size LiveViewSize => new Size(640, 360);
            public Bitmap GetTransformedImage() => null;
            public object GetExternalValue(string name) => null;
            /// <summary>
            /// Fields, so a test can set them in an object initializer; they feed the two mappings
            /// below.
            /// </summary>
            public float Zoom = 1, Offset = 0;
            /// <summary>
            /// The inverse of WindowPointFromDataPoint: it subtracts Offset, then divides by Zoom.
            /// </summary>
            public PointF DataPointFromWindowPoint(PointF p) => new PointF((p.X - Offset) / Zoom, (p.Y - Offset) / Zoom);
            /// <summary>
            /// Example with Zoom 0.5 and Offset 5: data point (20, 40) maps to window point (15,
            /// 25).
            /// </summary>
            public PointF WindowPointFromDataPoint(PointF p) => new PointF(p.X * Zoom + Offset, p.Y * Zoom + Offset);
            public void SetMenuEnabled(string tabName, bool enabled) { }
            /// <summary>
            /// Each call returns a new Button with no shared state, so a click can never reach the
            /// plugin.
            /// </summary>
            public IMenuButton AddMenuButton(string tab, string group, string name) => new Button();
            public IMenuLabel AddMenuLabel(string tab, string group, string name) => Status;
            public IMenuListButton AddMenuButtonList(string tab, string group, string name) => null;
            public IMenuContainer AddMenuContainer(string tab, string group, string name) => null;

            /// <summary>
            /// Raises the overlay event with the given renderer; if no handler is subscribed,
            /// nothing is drawn and the bitmap stays transparent.
            /// </summary>
            public void Paint(IRenderer r) => LiveViewRenderOverlay?.Invoke(this, new RenderOverlayEventArgs(r));
            /// <summary>
            /// Builds the event arguments with a click count of 1 and a wheel delta of 0.
            /// </summary>
            public void Mouse(MouseEventHandler h, MouseButtons b, int x, int y) => h?.Invoke(this, new MouseEventArgs(b, 1, x, y, 0));
            public void Move(int x, int y) => Mouse(MouseMove, MouseButtons.None, x, y);
            /// <summary>
            /// Down and Up report position (0, 0). The mouse test still expects 30 40 after Down,
            /// so a script's MouseX and MouseY must follow MouseMove.
            /// </summary>
            public void Down(MouseButtons b) => Mouse(MouseDown, b, 0, 0);
            public void Up(MouseButtons b) => Mouse(MouseUp, b, 0, 0);
            /// <summary>
            /// The flag picks KeyDown or KeyUp, and the key code is carried in the KeyEventArgs.
            /// </summary>
            public void Key(bool down, Keys k) => (down ? KeyDown : KeyUp)?.Invoke(this, new KeyEventArgs(k));
            /// <summary>
            /// The mouse test calls this after it sets Device, so the plugin is told about the new
            /// source.
            /// </summary>
            public void OnDeviceChanged() => DeviceChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A menu button stub: Image and AutoCheckOnClick discard their values, and Click is never
        /// raised.
        /// </summary>
        class Button : IMenuButton
        {
            public Image Image { set { } }
            public bool Checked { get; set; }
            public bool AutoCheckOnClick { set { } }
            public bool Enabled { get; set; }
            public event EventHandler Click;
        }

        /// <summary>
        /// Keeps the last text set, which is how Status records what the plugin writes.
        /// </summary>
        class Label : IMenuLabel
        {
            public string Text { get; set; }
        }

        /// <summary> A live view renderer (not a GDIRenderer) that draws onto a bitmap and keeps the texts. </summary>
        class LiveRenderer : IRenderer, IDisposable
        {
            /// <summary>
            /// All drawing is passed on to this renderer, so Live and Saved put their pixels on
            /// bitmaps in the same way.
            /// </summary>
            readonly GDIRenderer _r;
            /// <summary>
            /// Filled in call order by DrawText; Live copies it out before the renderer is
            /// disposed.
            /// </summary>
            public readonly List<string> Texts = new List<string>();
            public LiveRenderer(Bitmap b) { _r = new GDIRenderer(b); }
            public BlendMode Blending { set { _r.Blending = value; } }
            public SizeF Scaling { set { _r.Scaling = value; } }
            public float Rotation { set { _r.Rotation = value; } }
            public float Alpha { set { _r.Alpha = value; } }
            public Color Color { set { _r.Color = value; } }
            public float LineWidth { set { _r.LineWidth = value; } }
            public IFont LoadFont(string name, float size, FontStyle style) => _r.LoadFont(name, size, style);
            public SizeF MeasureString(string text, IFont font) => _r.MeasureString(text, font);
            /// <summary>
            /// Records the text before drawing it, so a test can read values a script prints
            /// without decoding pixels.
            /// </summary>
            public void DrawText(string text, float x, float y, IFont font) { Texts.Add(text); _r.DrawText(text, x, y, font); }
            public void DrawRectangle(RectangleF rect) => _r.DrawRectangle(rect);
            public void DrawFilledRectangle(float x, float y, float w, float h) => _r.DrawFilledRectangle(x, y, w, h);
            public void DrawLine(float x0, float y0, float x1, float y1) => _r.DrawLine(x0, y0, x1, y1);
            public void DrawLine(PointF p0, PointF p1) => _r.DrawLine(p0, p1);
            public void DrawOval(float x, float y, float w, float h) => _r.DrawOval(x, y, w, h);
            /// <summary>
            /// Disposes only the inner renderer; the bitmap it draws on stays with the caller.
            /// </summary>
            public void Dispose() => _r.Dispose();
        }

        /// <summary>
        /// Creates a plugin through its factory for the given context, calls OnLoad, then writes
        /// the script to a file and loads it.
        /// </summary>
        static PluginDrawing.PluginDrawing Load(Context ctx, string script)
        {
            var plugin = (PluginDrawing.PluginDrawing)new PluginDrawing.PluginDrawingFactory().Create(ctx);
            plugin.OnLoad();
            // The same temp file is overwritten on every call, so each Load reads the script it
            // was just given.
            var path = Path.Combine(Path.GetTempPath(), "drawing-test.lua");
            File.WriteAllText(path, script);
            plugin.LoadScript(path);
            return plugin;
        }

        /// <summary>
        /// The new 100x130 bitmap starts fully transparent, which is why the tests read alpha 0 as
        /// "nothing drawn here".
        /// </summary>
        static Bitmap Live(Context ctx, List<string> texts = null)
        {
            var bmp = new Bitmap(100, 130);
            using (var r = new LiveRenderer(bmp))
            {
                ctx.Paint(r);
                // Copies the recorded texts inside the using block, before the renderer is
                // disposed.
                texts?.AddRange(r.Texts);
            }
            return bmp;
        }

        /// <summary> A saved image, drawn over as MainViewModel.RenderOverlay does. </summary>
        static Bitmap Saved(PluginDrawing.PluginDrawing plugin)
        {
            // The same size as Live's bitmap, so one set of coordinates checks both images.
            var bmp = new Bitmap(100, 130);
            // When the plugin reports no overlay, the bitmap is returned untouched and fully
            // transparent.
            if (plugin.HasOverlay)
                plugin.RenderOverlay(bmp);
            return bmp;
        }

        /// <summary>
        /// Compares the full ARGB value, so a half-transparent pixel does not match an opaque
        /// colour.
        /// </summary>
        static bool Is(Bitmap b, int x, int y, Color c) => b.GetPixel(x, y).ToArgb() == c.ToArgb();

        /// <summary>
        /// Scans from Left and Top inclusive to Right and Bottom exclusive, and stops at the first
        /// pixel that matches.
        /// </summary>
        static bool Any(Bitmap b, Rectangle area, Func<Color, bool> match)
        {
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (match(b.GetPixel(x, y))) return true;
            return false;
        }

        [Fact]
        public void Script_DrawsShapesAndText_OnLiveViewAndSavedImages()
        {
            var ctx = new Context();
            var plugin = Load(ctx, @"
                SetColor(255, 0, 0) SetLineWidth(3) DrawLine(10, 10, 90, 10)
                SetColor(0, 255, 0) DrawRectangle(10, 20, 30, 30)
                SetColor(0, 0, 255) DrawFilledRectangle(50, 20, 30, 30)
                SetColor(255, 255, 0) DrawFilledCircle(10, 60, 30, 30)
                SetColor(0, 255, 255) DrawCircle(50, 60, 30, 30)
                SetColor(255, 255, 255) SetAlpha(0.5) DrawFilledRectangle(0, 100, 20, 10)
                SetAlpha(1) SetFont('Arial', 20) DrawText('W', 60, 100)");
            // After a successful load, the status shows just the script's file name.
            Assert.Equal("drawing-test.lua", ctx.Status.Text);
            // Both outputs must pass the same pixel checks, so the live view and saved images draw
            // alike.
            foreach (var bmp in new[] { Live(ctx), Saved(plugin) })
            {
                Assert.True(Is(bmp, 50, 9, Color.Red) && Is(bmp, 50, 11, Color.Red) && bmp.GetPixel(50, 14).A == 0);
                // DrawRectangle draws only the outline: x = 10 on the left edge is green, and (25,
                // 35) inside it is empty.
                Assert.True(Is(bmp, 10, 35, Color.Lime) && bmp.GetPixel(25, 35).A == 0);
                // (65, 35) lies inside the filled blue square spanning x 50 to 80. (25, 75) is the
                // centre of the filled circle whose box starts at (10, 60) and measures 30.
                Assert.True(Is(bmp, 65, 35, Color.Blue) && Is(bmp, 25, 75, Color.Yellow));
                // The outlined circle is hollow at its centre (65, 75). The search looks for a
                // mostly cyan pixel in a small strip on its right side, allowing for anti-aliased
                // colours.
                Assert.True(bmp.GetPixel(65, 75).A == 0 && Any(bmp, new Rectangle(82, 74, 8, 3), c => c.G > 200 && c.B > 200 && c.R < 100));
                // White at alpha 0.5 gives about 0.5 × 255 ≈ 128, so the alpha is checked in a
                // small range around that value.
                Assert.InRange(bmp.GetPixel(10, 105).A, 120, 135);
                // Alpha is back to 1 and the colour is still white, so the 'W' glyph must leave at
                // least one opaque pixel with red and blue at 255.
                Assert.True(Any(bmp, new Rectangle(60, 100, 30, 30), c => c.A == 255 && c.R == 255 && c.B == 255));
            }
        }

        [Fact]
        public void OverlayDisabled_DrawsOnLiveViewOnly()
        {
            var ctx = new Context();
            // The overlay is switched off from inside the script, but the drawing still happens on
            // the live view.
            var plugin = Load(ctx, "SetOverlayEnabled(false) SetColor(255, 0, 0) DrawFilledRectangle(0, 0, 10, 10)");
            Assert.True(Is(Live(ctx), 5, 5, Color.Red));
            // The saved image gets nothing at (5, 5).
            Assert.Equal(0, Saved(plugin).GetPixel(5, 5).A);
        }

        [Fact]
        public void RelativeCoordinates_AreDataPoints_MappedOnTheLiveViewOnly()
        {
            // A zoomed-out and shifted view, so data and window coordinates differ.
            var ctx = new Context { Zoom = 0.5f, Offset = 5 };
            var plugin = Load(ctx, "EnabledRelativeCoordinates() SetColor(255, 0, 0) DrawFilledRectangle(20, 40, 10, 10)");
            var live = Live(ctx);
            // With Zoom 0.5 and Offset 5, the rectangle at data (20, 40), size 10, covers window x
            // 15 to 20 and y 25 to 30, so (17, 27) is red. The unmapped spot (25, 45) stays empty.
            Assert.True(Is(live, 17, 27, Color.Red) && live.GetPixel(25, 45).A == 0);
            var saved = Saved(plugin);
            // The saved image uses the data coordinates unchanged, covering x 20 to 30 and y 40 to
            // 50.
            Assert.True(Is(saved, 25, 45, Color.Red) && saved.GetPixel(17, 27).A == 0);
        }

        [Fact]
        public void MouseKeysSizesAndPixels_AnswerFromLiveViewAndNewestFrame()
        {
            // A 20x10 frame: columns 0 to 9 are red and columns 10 to 19 are blue.
            var png = Path.Combine(Path.GetTempPath(), "drawing-frame.png");
            using (var frame = new Bitmap(20, 10))
            {
                using (var g = Graphics.FromImage(frame))
                {
                    g.Clear(Color.Blue);
                    g.FillRectangle(Brushes.Red, 0, 0, 10, 10);
                }
                frame.Save(png);
            }
            var ctx = new Context();
            // The script draws one text with all the answers joined by spaces; the last three are
            // pixel reads from the newest frame.
            var plugin = Load(ctx, "DrawText(table.concat({MouseX(), MouseY(), tostring(MouseDown(1)), tostring(MouseDown(2)), " +
                "tostring(KeyDown(65)), GraphicsWidth(), GraphicsHeight(), DataWidth(), DataHeight(), " +
                "ReadPixel(1, 1, 2), ReadPixel(1, 1, 0), ReadPixel(15, 8, 0)}, ' '), 0, 0)");
            // The device reads the saved PNG as its source and is disposed at the end of the
            // block.
            using (ctx.Device = new VideoCaptureDevice(png))
            {
                ctx.OnDeviceChanged();
                ctx.Move(30, 40);
                // The right button is pressed, and the expected text has MouseDown(1) false and
                // MouseDown(2) true.
                ctx.Down(MouseButtons.Right);
                // Keys.A has code 65, matching KeyDown(65) in the script.
                ctx.Key(true, Keys.A);
                var texts = new List<string>();
                var sw = Stopwatch.StartNew();
                // Frames arrive on their own schedule, so the overlay is painted again until the
                // three pixel reads are no longer all 0, for up to 5 seconds.
                do
                {
                    texts.Clear();
                    Live(ctx, texts);
                } while (texts[0].EndsWith(" 0 0 0") && sw.ElapsedMilliseconds < 5000);
                // From the expected values: the mouse position prints with one decimal, and the
                // sizes are the live view's 640x360 and the frame's 20x10. ReadPixel(1, 1, 2) =
                // 255 and ReadPixel(1, 1, 0) = 0 on red, and ReadPixel(15, 8, 0) = 255 on blue, so
                // channel 0 is blue and channel 2 is red.
                Assert.Equal("30.0 40.0 false true true 640 360 20 10 255 0 255", texts[0]);

                ctx.Up(MouseButtons.Right);
                ctx.Key(false, Keys.A);
                texts.Clear();
                Live(ctx, texts);
                // After the releases, both buttons and the key read false; the rest of the text is
                // not checked again.
                Assert.StartsWith("30.0 40.0 false false false ", texts[0]);
            }
        }

        [Fact]
        public void LuaError_IsShownAndStopsTheScript()
        {
            var ctx = new Context();
            // The error comes only after the rectangle has been drawn.
            var plugin = Load(ctx, "SetColor(255, 0, 0) DrawFilledRectangle(0, 0, 10, 10) NoSuchFunction()");
            // Right after loading, before the first paint, the plugin still reports an overlay.
            Assert.True(plugin.HasOverlay);
            // The first paint runs the script up to the error, so the red rectangle is already
            // drawn.
            Assert.True(Is(Live(ctx), 5, 5, Color.Red));
            Assert.Contains("NoSuchFunction", ctx.Status.Text);
            // After the error the overlay is off, and the next paint draws nothing.
            Assert.False(plugin.HasOverlay);
            Assert.Equal(0, Live(ctx).GetPixel(5, 5).A);

            // A syntax error is reported at load time rather than at the first paint.
            plugin = Load(ctx, "DrawLine(0, 0,");
            Assert.StartsWith("Script stopped", ctx.Status.Text);
            Assert.False(plugin.HasOverlay);
        }

        [Fact]
        public void ExternalValues_AreTheOpenDevicesPropertyValues()
        {
            // Uses the real window, model and PluginContext instead of the fake Context.
            using (var form = new MainForm())
            {
                var model = new MainViewModel();
                var context = new PluginContext(form, model);
                var plugin = (PluginDrawing.PluginDrawing)new PluginDrawing.PluginDrawingFactory().Create(context);
                plugin.OnLoad();
                var path = Path.Combine(Path.GetTempPath(), "drawing-external.lua");
                File.WriteAllText(path, "DrawText(GetExternalValueNumber('Brightness') .. ' ' .. " +
                    "tostring(GetExternalValueBoolean('WDR')) .. ' [' .. GetExternalValueString('Nothing') .. ']', 0, 0)");
                plugin.LoadScript(path);
                // Opens the simulated camera, whose properties provide the external values.
                model.SetDevice("DFK Simulated Color (41000101)");
                using (model.Device)
                using (var bmp = new Bitmap(10, 10))
                using (var r = new LiveRenderer(bmp))
                {
                    // Sets the value that GetExternalValueNumber('Brightness') should read back.
                    model.Device.FindInterface<RangeInterface>(PropertyID.Brightness, PropertyElementID.Value).Value = 12;
                    context.OnRenderOverlay(new RenderOverlayEventArgs(r));
                    // The expected text shows the number printed as 12.0, WDR read as false and an
                    // unknown name as an empty string.
                    Assert.Equal(new[] { "12.0 false []" }, r.Texts);
                }
            }
        }
    }
}
