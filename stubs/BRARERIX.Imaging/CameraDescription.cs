// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// One simulated camera, read from a &lt;camera&gt; element of cameras.xml (the file's header
    /// comment describes the elements). Parse throws FormatException on a bad description.
    /// </summary>
    internal sealed class CameraDescription
    {
        public string Name;
        public string Serial = string.Empty;
        public List<FormatDescription> Formats = new List<FormatDescription>();
        public FormatDescription DefaultFormat;
        public float[] FrameRates = new float[0];
        public float DefaultFrameRate;
        public string[] VideoNorms = new string[0];
        public string[] InputChannels = new string[0];
        public List<ItemDescription> Items = new List<ItemDescription>();
        public DriverDescription Driver = new DriverDescription();
        /// <summary>Bayer layout of a colour camera's Y800/Y16 frames ("RGGB", ...); null: grey.</summary>
        public string Mosaic;
        /// <summary>Per-frame driver metadata key, and the values cycled frame by frame.</summary>
        public uint SampleInfoKey;
        public uint[] SampleInfoValues = new uint[0];
        /// <summary>The element's text, to tell a changed description from an unchanged one.</summary>
        public string Source;

        public int SensorWidth
        {
            get { return Formats.Max(f => f.Width * f.BinningH * f.SkippingH); }
        }

        public int SensorHeight
        {
            get { return Formats.Max(f => f.Height * f.BinningV * f.SkippingV); }
        }

        public bool IsColor
        {
            get { return Driver.DeviceType != CameraInfo.DeviceType.Monochrome; }
        }

        public ItemDescription FindItem(Guid id)
        {
            return Items.FirstOrDefault(i => i.Id == id);
        }

        public static CameraDescription Parse(XElement camera)
        {
            var d = new CameraDescription();
            d.Source = camera.ToString(SaveOptions.DisableFormatting);
            d.Name = Required(camera, "name");
            d.Serial = (string)camera.Attribute("serial") ?? string.Empty;
            d.Mosaic = (string)camera.Attribute("mosaic");
            if (d.Mosaic != null && !new[] { "RGGB", "GRBG", "GBRG", "BGGR" }.Contains(d.Mosaic))
                throw new FormatException("Unknown mosaic " + d.Mosaic);

            foreach (var f in camera.Elements("format"))
                d.Formats.AddRange(ParseFormats(f));
            // The first of equal names wins.
            d.Formats = d.Formats.GroupBy(f => f.Name).Select(g => g.First()).ToList();
            if (d.Formats.Count == 0)
                throw new FormatException("Camera " + d.Name + " has no format");
            string defaultFormat = (string)camera.Attribute("format");
            d.DefaultFormat = d.Formats.FirstOrDefault(f => f.Name == defaultFormat) ?? d.Formats[0];

            var rates = camera.Element("framerates");
            if (rates != null)
                d.FrameRates = Words(rates.Value).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).Distinct().ToArray();
            if (d.FrameRates.Length == 0)
                d.FrameRates = new float[] { 30f };
            var defaultRate = camera.Attribute("framerate");
            d.DefaultFrameRate = defaultRate != null ? float.Parse(defaultRate.Value, CultureInfo.InvariantCulture) : d.FrameRates[0];
            if (!d.FrameRates.Contains(d.DefaultFrameRate))
                throw new FormatException("Default frame rate " + d.DefaultFrameRate + " is not listed");

            d.VideoNorms = camera.Elements("videonorm").Select(e => e.Value.Trim()).ToArray();
            d.InputChannels = camera.Elements("inputchannel").Select(e => e.Value.Trim()).ToArray();

            var sample = camera.Element("sampleinfo");
            if (sample != null)
            {
                d.SampleInfoKey = ParseUInt(Required(sample, "key"));
                d.SampleInfoValues = Words(sample.Value).Select(ParseUInt).ToArray();
            }

            var driver = camera.Element("driver");
            if (driver != null)
                d.Driver = ParseDriver(driver, d.Name);
            else
                d.Driver.Model = d.Name;

            foreach (var item in camera.Elements("item"))
                d.Items.Add(ParseItem(item));
            if (d.Items.Select(i => i.Id).Distinct().Count() != d.Items.Count)
                throw new FormatException("Camera " + d.Name + " lists an item twice");
            return d;
        }

        static IEnumerable<FormatDescription> ParseFormats(XElement f)
        {
            int width = Int(Required(f, "width"));
            int height = Int(Required(f, "height"));
            int[] binning = Factors((string)f.Attribute("binning"));
            int[] skipping = Factors((string)f.Attribute("skipping"));
            if (width <= 0 || height <= 0)
                throw new FormatException("Bad format size");
            foreach (var code in Words(Required(f, "fourcc")))
            {
                var info = PixelFormatInfo.FromText(code);
                if (info == null)
                    throw new FormatException("Unknown FourCC " + code);
                yield return new FormatDescription
                {
                    Pixel = info, Width = width, Height = height,
                    BinningH = binning[0], BinningV = binning[1],
                    SkippingH = skipping[0], SkippingV = skipping[1],
                };
            }
        }

        // "2" means 2x2, "2x1" horizontal 2 and vertical 1; none means 1x1.
        static int[] Factors(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new[] { 1, 1 };
            var parts = text.Split('x');
            int h = Int(parts[0]);
            int v = parts.Length > 1 ? Int(parts[1]) : h;
            if (h < 1 || v < 1)
                throw new FormatException("Bad binning or skipping factor " + text);
            return new[] { h, v };
        }

        static DriverDescription ParseDriver(XElement e, string cameraName)
        {
            var d = new DriverDescription();
            d.Model = (string)e.Attribute("model") ?? cameraName;
            d.DeviceClass = ParseUInt((string)e.Attribute("class") ?? "0");
            d.DeviceSubClass = ParseUInt((string)e.Attribute("subclass") ?? "0");
            d.ColorEnhance = Int((string)e.Attribute("colorenhance") ?? "-2");
            string sensor = (string)e.Attribute("sensor");
            if (sensor != null)
                d.SensorType = (CameraInfo.SensorType)Enum.Parse(typeof(CameraInfo.SensorType), sensor);
            string type = (string)e.Attribute("devicetype");
            if (type != null)
                d.DeviceType = (CameraInfo.DeviceType)Enum.Parse(typeof(CameraInfo.DeviceType), type);
            string version = (string)e.Attribute("version");
            if (version != null)
                d.Version = Version.Parse(version);
            return d;
        }

        static ItemDescription ParseItem(XElement e)
        {
            string id = Required(e, "id");
            var item = new ItemDescription
            {
                Id = ResolveGuid(id),
                Name = (string)e.Attribute("name") ?? ShortName(id),
                Category = (string)e.Attribute("category") ?? "Other",
            };
            foreach (var el in e.Elements("element"))
            {
                string elementId = Required(el, "id");
                var element = new ElementDescription
                {
                    Id = ResolveGuid(elementId),
                    Name = (string)el.Attribute("name") ?? ShortName(elementId),
                };
                foreach (var itf in el.Elements())
                    element.Interfaces.Add(ParseInterface(itf));
                if (element.Interfaces.Select(i => i.Kind).Distinct().Count() != element.Interfaces.Count)
                    throw new FormatException("Element " + element.Name + " lists an interface twice");
                item.Elements.Add(element);
            }
            return item;
        }

        static InterfaceDescription ParseInterface(XElement e)
        {
            InterfaceKind kind;
            if (!Enum.TryParse(e.Name.LocalName, out kind))
                throw new FormatException("Unknown interface " + e.Name.LocalName);
            var d = new InterfaceDescription { Kind = kind };
            d.ReadOnly = (bool?)e.Attribute("readonly") ?? false;
            d.Available = (bool?)e.Attribute("available") ?? true;
            switch (kind)
            {
                case InterfaceKind.Range:
                case InterfaceKind.AbsoluteValue:
                    d.Min = Number(Required(e, "min"));
                    d.Max = Number(Required(e, "max"));
                    d.Default = Number(Required(e, "default"));
                    if (d.Min > d.Max || d.Default < d.Min || d.Default > d.Max)
                        throw new FormatException("Bad range " + d.Min + ".." + d.Max + " default " + d.Default);
                    d.Unit = (string)e.Attribute("unit") ?? string.Empty;
                    d.Log = (string)e.Attribute("dim") == "log";
                    if (d.Log && d.Min <= 0)
                        throw new FormatException("A logarithmic value needs a positive minimum");
                    break;
                case InterfaceKind.Switch:
                    d.Default = ((bool?)e.Attribute("default") ?? false) ? 1 : 0;
                    break;
                case InterfaceKind.MapStrings:
                    d.Strings = e.Elements("string").Select(s => s.Value).ToArray();
                    if (d.Strings.Length == 0)
                        throw new FormatException("MapStrings without strings");
                    string def = (string)e.Attribute("default");
                    d.Default = def == null ? 0 : Array.IndexOf(d.Strings, def);
                    if (d.Default < 0)
                        throw new FormatException("Default string " + def + " is not listed");
                    break;
            }
            return d;
        }

        /// <summary>A GUID literal, or the name of a VCDGUIDs field.</summary>
        static Guid ResolveGuid(string text)
        {
            Guid g;
            if (Guid.TryParse(text, out g))
                return g;
            var field = typeof(VCDGUIDs).GetField(text, BindingFlags.Public | BindingFlags.Static);
            if (field == null)
                throw new FormatException("Unknown id " + text);
            return (Guid)field.GetValue(null);
        }

        static string ShortName(string id)
        {
            int i = id.IndexOf('_');
            return i >= 0 ? id.Substring(i + 1) : id;
        }

        static string Required(XElement e, string attribute)
        {
            var a = e.Attribute(attribute);
            if (a == null)
                throw new FormatException("<" + e.Name.LocalName + "> needs " + attribute);
            return a.Value;
        }

        static string[] Words(string text)
        {
            return text.Split(new[] { ' ', '\t', '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static int Int(string text)
        {
            return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        static double Number(string text)
        {
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static uint ParseUInt(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return uint.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
