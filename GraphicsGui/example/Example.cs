namespace GraphicsGui.Example
{
    using System.Drawing;
    using System.Drawing.Imaging;
    using PluginInterface;

    /// <summary> Paints a multi-line label and a focused text box into a PNG. </summary>
    public static class Example
    {
        /// <summary> Writes the PNG to the first argument, or to example.png. </summary>
        public static void Main(string[] args)
        {
            var label = new MyLabel("Exposure: 1/30 s\nGain: 4.5 dB") { TextAlign = ContentAlignment.TopCenter };
            var box = new MyTextBox("Name of the snap") { Focus = true, Color = Color.Yellow };

            using (var png = new Bitmap(240, 100))
            using (var g = Graphics.FromImage(png))
            {
                g.Clear(Color.Black);
                g.DrawImage(Paint(label, 240, 50), 10, 5);
                g.DrawImage(Paint(box, 240, 30), 10, 65);
                png.Save(args.Length > 0 ? args[0] : "example.png", ImageFormat.Png);
            }
        }

        /// <summary> Paints a gadget onto a bitmap of its own. </summary>
        static Bitmap Paint(MyGadget gadget, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var renderer = new GDIRenderer(bitmap))
            {
                gadget.OnPaint(renderer);
            }
            return bitmap;
        }
    }
}
