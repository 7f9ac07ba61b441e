/*
 * Tests the plugin library's GDI renderer, the GraphicsGui gadgets and the plugin manager.
 * Rendering tests draw into bitmaps and read pixels back. Ink and RowHasInk find the pixels that a
 * colour test matches, and the tests compare those boxes and single pixels with the sizes and
 * positions the drawing calls asked for. The plugin test copies this assembly into a temporary
 * folder and runs the manager in a separate application domain. There RecordingContext collects
 * each call the two test plugins receive, so loading, language changes and closing can be checked
 * in order as one list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GraphicsGui;
using PluginInterface;
using Rendering;
using Xunit;

namespace Tests
{
    /// <summary> PluginInterface (PluginManager, GDIRenderer) and the GraphicsGui gadgets. </summary>
    public class PluginInterfaceTests
    {
        /// <summary>
        /// Uses ranges, not exact values, so red text pixels blended with the background still
        /// match as long as red stays strong.
        /// </summary>
        static bool IsRed(Color c) => c.R > 150 && c.G < 100 && c.B < 100;

        /// <summary> The box that holds every pixel of the bitmap's rows top to bottom that matches, or empty. </summary>
        static Rectangle Ink(Bitmap bmp, Func<Color, bool> match, int top = 0, int bottom = int.MaxValue)
        {
            // x1 stays -1 while nothing matches, which selects the empty result. Otherwise right
            // and bottom are exclusive, so a single match at (3,4) gives left 3, top 4, right 4,
            // bottom 5.
            int x0 = int.MaxValue, y0 = int.MaxValue, x1 = -1, y1 = -1;
            // Rows run from top inclusive to bottom exclusive, clipped to the height. Ink(bmp, m,
            // 0, gap) and Ink(bmp, m, gap) therefore split the rows without overlap.
            for (int y = top; y < Math.Min(bottom, bmp.Height); y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (match(bmp.GetPixel(x, y)))
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y);
                        x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                    }
            return x1 < 0 ? Rectangle.Empty : Rectangle.FromLTRB(x0, y0, x1 + 1, y1 + 1);
        }

        static bool RowHasInk(Bitmap bmp, int y, Func<Color, bool> match) =>
            Enumerable.Range(0, bmp.Width).Any(x => match(bmp.GetPixel(x, y)));

        [Fact]
        public void GDIRenderer_HonoursAlphaNotColorAlpha_LineWidth_ScalingAndRotationAboutTheAnchor()
        {
            using (var bmp = new Bitmap(100, 100))
            using (var r = new GDIRenderer(bmp))
            {
                // The colour's own alpha is 0, yet pixel (5,5) comes out fully opaque. The
                // renderer's Alpha governs, and set to 0.5 it gives about 127, so 126 to 129
                // allows for rounding.
                r.Color = Color.FromArgb(0, 255, 0, 0);
                r.DrawFilledRectangle(0, 0, 10, 10);
                r.Alpha = 0.5f;
                r.DrawFilledRectangle(10, 0, 10, 10);
                Assert.Equal(255, bmp.GetPixel(5, 5).A);
                Assert.InRange(bmp.GetPixel(15, 5).A, 126, 129);

                r.Alpha = 1;
                // A 7-pixel line centred on y=5 covers roughly rows 2 to 8, so (60,7) is reached;
                // a 1-pixel line would miss it.
                r.LineWidth = 7;
                r.DrawLine(30, 5, 90, 5);
                Assert.Equal(255, bmp.GetPixel(60, 7).A);

                // Scaling stretches the size about the anchor (10,20): width 10 becomes 20,
                // covering x 10 to 30. So x=27 is filled and x=33 is not; scaling the position too
                // would give 20 to 40 and fill x=33.
                r.Scaling = new SizeF(2, 1);
                r.DrawFilledRectangle(10, 20, 10, 10);
                Assert.Equal(255, bmp.GetPixel(27, 25).A);
                Assert.Equal(0, bmp.GetPixel(33, 25).A);

                r.Scaling = new SizeF(1, 1);
                // Rotation turns the 30 by 10 box about its anchor (60,40). Unturned it would
                // cover (75,45); turned, it spans about x 50 to 60 and y 40 to 70, which holds
                // (55,65).
                r.Rotation = 90;
                r.DrawFilledRectangle(60, 40, 30, 10);
                Assert.Equal(255, bmp.GetPixel(55, 65).A);
                Assert.Equal(0, bmp.GetPixel(75, 45).A);
            }
        }

        /// <summary>
        /// A font object this renderer never created, with the same name, size and style as the one
        /// loaded below.
        /// </summary>
        class OtherFont : IFont
        {
            public string Name => "Arial";
            public float Size => 14;
            public FontStyle Style => FontStyle.Regular;
        }

        [Fact]
        public void GDIRenderer_DrawsAFontAnotherRendererLoaded()
        {
            using (var bmp = new Bitmap(100, 40))
            using (var r = new GDIRenderer(bmp))
            {
                var own = r.LoadFont("Arial", 14, FontStyle.Regular);
                // Measuring it must equal measuring the renderer's own equivalent font, and
                // drawing it must leave opaque pixels.
                Assert.Equal(r.MeasureString("Hello", own), r.MeasureString("Hello", new OtherFont()));
                r.DrawText("Hello", 0, 0, new OtherFont());
                Assert.NotEqual(Rectangle.Empty, Ink(bmp, c => c.A > 200));
            }
        }

        [Fact]
        public void MyLabel_PaintsItsDataSourceAsAlignedLinesAndSizesItself()
        {
            using (var bmp = new Bitmap(300, 120))
            using (var r = new GDIRenderer(bmp))
            {
                // The constructor's text is not what gets painted; after painting, Text equals the
                // DataSource.
                var label = new MyLabel("unused")
                {
                    DataSource = "AB\nCDEFGH",
                    Color = Color.Red,
                    TextAlign = ContentAlignment.TopRight,
                    Padding = new Padding(5, 0, 5, 0),
                };
                var panel = new MyPanel();
                panel.Gadgets.Add(label);
                // Painting through the panel is what gives the label its size.
                panel.OnPaint(r);

                var font = label.InternalFont;
                var first = r.MeasureString("AB", font);
                var second = r.MeasureString("CDEFGH", font);
                Assert.Equal("AB\nCDEFGH", label.Text);
                Assert.Equal(new Size((int)second.Width + 10, (int)((first.Height + second.Height) * 1.1f)), label.Size);

                // Two bands of text with a gap between them, right-aligned to the gadget's edge.
                var all = Ink(bmp, IsRed);
                // The first row inside the ink box with no red lies between the two lines.
                var gap = Enumerable.Range(all.Top, all.Height).First(y => !RowHasInk(bmp, y, IsRed));
                var top = Ink(bmp, IsRed, 0, gap);
                var bottom = Ink(bmp, IsRed, gap);
                // Both lines end within 4 pixels of the right edge, so the short line "AB" must
                // start more than half its width to the right of "CDEFGH".
                Assert.InRange(top.Right, label.Size.Width - 4, label.Size.Width);
                Assert.InRange(bottom.Right, label.Size.Width - 4, label.Size.Width);
                Assert.True(top.Left > bottom.Left + first.Width / 2, top + " " + bottom);
            }
        }

        [Fact]
        public void MyTextBox_DrawsTheFocusBorderOnlyWhileFocused()
        {
            var box = new MyTextBox("text") { Color = Color.Red };
            // The focus border is recognised by this exact colour, sampled at the middle of the
            // left edge and on the bottom row.
            Func<Color, bool> focusBlue = c => c.R == 53 && c.G == 155 && c.B == 255;
            // The same box is painted into a fresh bitmap twice, focused first and then not.
            // BorderColor stays transparent in both states, so the border comes only from Focus.
            foreach (var focus in new[] { true, false })
            {
                using (var bmp = new Bitmap(200, 60))
                using (var r = new GDIRenderer(bmp))
                {
                    box.Focus = focus;
                    box.OnPaint(r);
                    Assert.Equal(focus, focusBlue(bmp.GetPixel(0, box.Size.Height / 2)));
                    Assert.Equal(focus, focusBlue(bmp.GetPixel(box.Size.Width / 2, box.Size.Height - 1)));
                    Assert.Equal(Color.Transparent, box.BorderColor);
                    Assert.NotEqual(Rectangle.Empty, Ink(bmp, IsRed));
                }
            }
        }

        /// <summary> A context that records what the test plugins do. </summary>
        class RecordingContext : IPluginContext
        {
            /// <summary>
            /// Holds, in order, the plugins' records followed by Run's own summary lines.
            /// </summary>
            public List<string> Calls = new List<string>();
            /// <summary>
            /// These members are required by the interface; nothing here raises or uses them.
            /// </summary>
            public event EventHandler DeviceChange, DeviceChanged;
            public event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
            public event MouseEventHandler MouseMove, MouseDown, MouseUp;
            public event KeyEventHandler KeyDown, KeyUp;
            public Form MainForm => null;
            public ImageSource.VideoCaptureDevice Device => null;
            public string ProgramPath => null;
            public Size LiveViewSize => Size.Empty;
            public Bitmap GetTransformedImage() => null;
            public object GetExternalValue(string name) => null;
            public PointF DataPointFromWindowPoint(PointF p) => p;
            public PointF WindowPointFromDataPoint(PointF p) => p;
            public void SetMenuEnabled(string tabName, bool enabled) { }
            public IMenuButton AddMenuButton(string tabName, string groupName, string controlName) => null;
            public IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName) => null;
            public IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName) => null;
            public IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName) => null;
        }

        public class LaterTestPlugin : Plugin
        {
            public LaterTestPlugin(IPluginContext ctx) : base(ctx) { }
            /// <summary>
            /// Records under GetType().Name, so EarlierTestPlugin, which inherits this, records
            /// under its own name.
            /// </summary>
            void Record(string call) => (Context as RecordingContext)?.Calls.Add(GetType().Name + "." + call);
            public override void OnLoad() => Record("OnLoad");
            public override void OnClose() => Record("OnClose");
            public override void SetLanguage(string lang) => Record("SetLanguage " + lang);
            public override bool HasOverlay => false;
            public override void RenderOverlay(Bitmap image) { }
        }

        public class EarlierTestPlugin : LaterTestPlugin
        {
            public EarlierTestPlugin(IPluginContext ctx) : base(ctx) { }
        }

        /// <summary>
        /// Export numbers set the order: the factory with 1000 comes before 1001 in every step of
        /// the expected list.
        /// </summary>
        [PluginExport(1001)]
        public class LaterTestPluginFactory : PluginFactory<LaterTestPlugin>
        {
            public LaterTestPluginFactory() : base("Later") { }
        }

        [PluginExport(1000)]
        public class EarlierTestPluginFactory : PluginFactory<EarlierTestPlugin>
        {
            public EarlierTestPluginFactory() : base("Earlier") { }
        }

        /// <summary>
        /// Runs the PluginManager in a domain whose program folder holds only a copy of this test
        /// assembly, so plugin DLLs that other tests bring into the test folder stay out; the
        /// other assemblies load from a copy of the test folder's DLLs in its bin subfolder (a
        /// private bin path; Mono drops one outside the program folder when its path has a dot).
        /// </summary>
        public class IsolatedPluginRun : MarshalByRefObject
        {
            public List<string> Run()
            {
                var ctx = new RecordingContext();
                // Init with "de" and then OnLoad gives each plugin OnLoad followed by SetLanguage
                // de, plugin by plugin.
                PluginManager.Init("de");
                PluginManager.OnLoad(ctx);
                var plugins = PluginManager.EnabledPlugins.Cast<Plugin>().ToList();
                // Each plugin's type name is followed by whether its Context is this context,
                // giving "True" when the manager passed it through.
                ctx.Calls.Add(string.Join(" ", plugins.Select(p => p.GetType().Name + (p.Context == ctx))));
                PluginManager.SetLanguage("en");
                // Calls OnClose on each plugin and leaves no enabled plugins, while Initialized
                // stays true.
                PluginManager.DestroyInstances();
                ctx.Calls.Add("left " + PluginManager.EnabledPlugins.Count() + " " + PluginManager.Initialized);
                return ctx.Calls;
            }
        }

        [Fact]
        public void PluginManager_FindsFactoriesBesideTheProgramAndRunsThePluginsInExportOrder()
        {
            // A fresh folder per run, so no earlier run's files take part.
            var folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.Copy(typeof(IsolatedPluginRun).Assembly.Location, Path.Combine(folder, "Tests.dll"));
            // A file that is not an assembly; the expected list holds only the two test plugins,
            // so the manager passes over it.
            File.WriteAllText(Path.Combine(folder, "native.dll"), "not an assembly");
            var bin = Directory.CreateDirectory(Path.Combine(folder, "bin")).FullName;
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)));
            }
            // PrivateBinPath is relative to ApplicationBase, so dependencies load from the copied
            // bin folder.
            var domain = AppDomain.CreateDomain("plugins", null,
                new AppDomainSetup { ApplicationBase = folder, PrivateBinPath = "bin" });
            try
            {
                // IsolatedPluginRun derives from MarshalByRefObject, so Run executes inside the
                // new domain, and the PluginManager state it changes belongs to that domain.
                var run = (IsolatedPluginRun)domain.CreateInstanceAndUnwrap(
                    typeof(IsolatedPluginRun).Assembly.FullName, typeof(IsolatedPluginRun).FullName);
                Assert.Equal(new[]
                {
                    "EarlierTestPlugin.OnLoad", "EarlierTestPlugin.SetLanguage de",
                    "LaterTestPlugin.OnLoad", "LaterTestPlugin.SetLanguage de",
                    "EarlierTestPluginTrue LaterTestPluginTrue",
                    "EarlierTestPlugin.SetLanguage en", "LaterTestPlugin.SetLanguage en",
                    "EarlierTestPlugin.OnClose", "LaterTestPlugin.OnClose",
                    "left 0 True",
                }, run.Run());
            }
            finally
            {
                // The domain is unloaded first, because its loaded assemblies come from the folder
                // deleted next.
                AppDomain.Unload(domain);
                Directory.Delete(folder, true);
            }
        }
    }
}
