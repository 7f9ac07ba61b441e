using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BRARERIX.Image;
using ICCapture.Net.Filter;
using ImageSource;

namespace ICCapture.Net
{
    /// <summary>
    /// Takes the live frames to the main window and keeps the last one for snapping. The main
    /// window registers itself as View.
    /// </summary>
    public static class FilterPipelineManager
    {
        private static readonly object _frameLock = new object();
        private static Bitmap _frame;
        private static readonly Dictionary<Tuple<PropertyID, PropertyElementID>, object> _params = new Dictionary<Tuple<PropertyID, PropertyElementID>, object>();
        private static volatile bool _craCalibrate;
        private static float[] _craGains;

        public static FilterPipelineMode Mode { get; set; }

        /// <summary>
        /// The window that displays the frames; while none is registered, frames are only kept.
        /// </summary>
        public static IMainView View { get; set; }

        /// <summary>
        /// Keeps an RGB32 copy of the frame (the frame's buffer belongs to the driver) and hands
        /// the frame to the view.
        /// </summary>
        public static void UpdateView(ImageDescriptor image)
        {
            image = ApplyFilters(image);
            lock (_frameLock)
            {
                var previous = _frame;
                image.CreateRGB32Bitmap(ref _frame, false);
                if (previous != _frame && previous != null)
                    previous.Dispose();
            }
            if (View != null)
                View.UpdateImage(image);
        }

        /// <summary>
        /// The last displayed frame with the view's rotation and flips, as a new bitmap; null
        /// before the first frame.
        /// </summary>
        internal static Bitmap GetTransformedImage()
        {
            var transform = View.Transform;
            lock (_frameLock)
            {
                return ImageUtil.TransformBitmap(_frame, transform.Angle, transform.VFlip, transform.HFlip);
            }
        }

        /// <summary>
        /// A started task whose result (owned by the caller) is the displayed image as
        /// GetTransformedImage gives it; it fails when there is none yet.
        /// </summary>
        public static Task<Bitmap> SnapImageAsync()
        {
            return Task.Run(() =>
            {
                var image = GetTransformedImage();
                if (image == null)
                    throw new InvalidOperationException(Localization.String_FailedToSnap);
                return image;
            });
        }

        /// <summary>
        /// Keeps the current value of a changed software filter property (ICFilterProperty) of the
        /// open device, for the filters' image work; a push of the CRA calibration makes the next
        /// frame the white image of the CRA correction.
        /// </summary>
        public static void UpdateParams(PropertyUpdateEventArgs e)
        {
            var model = MainViewModel.Instance;
            var device = model == null ? null : model.Device;
            var itf = device == null ? null : device.FindInterface(e.PropertyID, e.ElementID, e.InterfaceID);
            if (itf == null || !(itf.Element.Property is ICFilterProperty))
                return;

            object value = null;
            var range = itf as RangeInterface;
            var abs = itf as AbsoluteValueInterface;
            var sw = itf as SwitchInterface;
            var list = itf as ListValueInterface;
            if (range != null)
                value = range.Value;
            else if (abs != null)
                value = abs.Value;
            else if (sw != null)
                value = sw.Switch;
            else if (list != null)
                value = list.Value;
            else if (itf is ButtonInterface && e.PropertyID == PropertyID.CRACorrection)
                _craCalibrate = true;

            if (value != null)
            {
                lock (_params)
                {
                    _params[Tuple.Create(e.PropertyID, e.ElementID)] = value;
                }
            }
        }

        /// <summary>
        /// Forgets the values and the CRA calibration of the device before.
        /// </summary>
        internal static void ResetParams()
        {
            lock (_params)
            {
                _params.Clear();
            }
            _craGains = null;
        }

        /// <summary>
        /// The ToneMapping property's intensity as UpdateParams last received it.
        /// </summary>
        internal static double ToneMappingIntensity
        {
            get { return Param(PropertyID.ToneMapping, PropertyElementID.ToneMappingIntensity, ToneMappingY.DefaultIntensity); }
        }

        private static T Param<T>(PropertyID id, PropertyElementID element, T defaultValue)
        {
            lock (_params)
            {
                object value;
                return _params.TryGetValue(Tuple.Create(id, element), out value) && value is T ? (T)value : defaultValue;
            }
        }

        /// <summary>
        /// The frame with the software filter properties applied, each with the property's default
        /// until UpdateParams receives a value: tone mapping of a Y16 camera's frames, demosaicing of Bayer
        /// Y800 frames of the open source (FilterList.Source), then CRA correction, denoise, sharpness,
        /// brightness/contrast/gamma, hue/saturation, vignetting and perspective correction on
        /// an RGB32 copy. The frame itself comes back when no filter changes it. (The debug
        /// overlay is drawn by the view, MainViewController switches it.)
        /// </summary>
        private static ImageDescriptor ApplyFilters(ImageDescriptor image)
        {
            // FrameFilterContainer hands a camera's Y16 frames on as RGB32; tone mapping takes
            // their grey as Y16 again.
            var device = MainViewModel.Instance == null ? null : MainViewModel.Instance.Device;
            if (device != null && device.VideoFormatsAvailable && device.VideoFormat.StartsWith("Y16")
                && Param(PropertyID.ToneMapping, PropertyElementID.Value, true))
            {
                ImageDescriptor grey = null;
                image = ToneMappingY.Map(ImageDescriptor.CreateCopy(ImageType.Y16, image, ref grey, false), ToneMappingIntensity);
            }
            var source = FilterList.Source;
            if (source != null)
                image = DeBayerFilter.Demosaic(image, source.BayerFormat);

            int denoise = Param(PropertyID.Denoise, PropertyElementID.Value, 0);
            int sharpness = Param(PropertyID.Sharpness, PropertyElementID.Value, 0);
            int brightness = Param(PropertyID.Brightness, PropertyElementID.Value, 0);
            int contrast = Param(PropertyID.Contrast, PropertyElementID.Value, 0);
            int gamma = Param(PropertyID.Gamma, PropertyElementID.Value, 100);
            int hue = Param(PropertyID.Hue, PropertyElementID.Value, 0);
            int saturation = Param(PropertyID.Saturation, PropertyElementID.Value, 64);
            bool vignetting = Param(PropertyID.Vingetting, PropertyElementID.Value, false);
            bool perspective = Param(PropertyID.PerspectiveCorrection, PropertyElementID.Value, false);
            int strength = Param(PropertyID.PerspectiveCorrection, PropertyElementID.PerspectiveCorrectionStrength, 0);
            bool levels = brightness != 0 || contrast != 0 || gamma != 100;
            bool colour = hue != 0 || saturation != 64;
            bool cra = Param(PropertyID.CRACorrection, PropertyElementID.Value, false) && _craGains != null;
            if (!_craCalibrate && !cra && denoise <= 0 && sharpness <= 0 && !levels && !colour && !vignetting && !(perspective && strength != 0))
                return image;

            ImageDescriptor rgb = null;
            ImageDescriptor.CreateCopy(ImageType.RGB32, image, ref rgb, false);
            int w = rgb.Width, h = rgb.Height;
            var px = FilterUtil.GetBytes(rgb);

            if (_craCalibrate)
            {
                _craCalibrate = false;
                _craGains = CRAGains(px, w, h);
            }
            var gains = _craGains;
            if (cra && gains.Length == px.Length)
                for (int i = 0; i < px.Length; i++)
                    px[i] = FilterUtil.Clamp(px[i] * gains[i]);
            if (denoise > 0)
                Blend(px, BoxBlur(px, w, h), denoise / 25.0);
            if (sharpness > 0)
                Blend(px, BoxBlur(px, w, h), -sharpness / 4.0);
            if (levels)
            {
                // Gamma 100 is 1.0; a higher gamma darkens the middle tones. Contrast stretches
                // around the middle grey, brightness shifts by up to half the range.
                var lut = new byte[256];
                double exponent = Math.Max(1, gamma) / 100.0;
                for (int i = 0; i < 256; i++)
                    lut[i] = FilterUtil.Clamp((255 * Math.Pow(i / 255.0, exponent) - 128) * (100 + contrast) / 100 + 128 + brightness * 255 / 100.0);
                for (int i = 0; i < px.Length; i++)
                    if ((i & 3) != 3)
                        px[i] = lut[px[i]];
            }
            if (colour)
                HueSaturation(px, hue, saturation / 64.0);
            if (vignetting)
                Vignetting(px, w, h,
                    Param(PropertyID.Vingetting, PropertyElementID.VingettingLowerBound, 0.5),
                    Param(PropertyID.Vingetting, PropertyElementID.VingettingHigherBound, 1.0),
                    Param(PropertyID.Vingetting, PropertyElementID.VingettingPower, 0.5),
                    Param(PropertyID.Vingetting, PropertyElementID.VingettingInner, 0.5));
            if (perspective && strength != 0)
                px = Perspective(px, w, h, strength,
                    Param(PropertyID.PerspectiveCorrection, PropertyElementID.PerspectiveCorrectionOffsetX, 0.0),
                    Param(PropertyID.PerspectiveCorrection, PropertyElementID.PerspectiveCorrectionOffsetY, 0.0));

            FilterUtil.SetBytes(rgb, px);
            return rgb;
        }

        /// <summary>
        /// The CRA (lens shading) gains of each RGB32 byte from a white image: per colour, the
        /// means of a grid of up to 8x8 cells, interpolated between the cell centres, are raised to the
        /// brightest cell's mean. Alpha keeps gain 1.
        /// </summary>
        private static float[] CRAGains(byte[] px, int w, int h)
        {
            int n = Math.Max(1, Math.Min(8, Math.Min(w, h)));
            var mean = new double[n, n, 3];
            var count = new int[n, n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    count[y * n / h, x * n / w]++;
                    for (int c = 0; c < 3; c++)
                        mean[y * n / h, x * n / w, c] += px[(y * w + x) * 4 + c];
                }
            var top = new double[3];
            for (int cy = 0; cy < n; cy++)
                for (int cx = 0; cx < n; cx++)
                    for (int c = 0; c < 3; c++)
                        top[c] = Math.Max(top[c], mean[cy, cx, c] /= Math.Max(1, count[cy, cx]));

            var gains = new float[px.Length];
            for (int y = 0; y < h; y++)
            {
                double fy = Math.Min(n - 1, Math.Max(0, (y + 0.5) * n / h - 0.5));
                int y0 = (int)fy, y1 = Math.Min(n - 1, y0 + 1);
                for (int x = 0; x < w; x++)
                {
                    double fx = Math.Min(n - 1, Math.Max(0, (x + 0.5) * n / w - 0.5));
                    int x0 = (int)fx, x1 = Math.Min(n - 1, x0 + 1), i = (y * w + x) * 4;
                    for (int c = 0; c < 3; c++)
                    {
                        double tx = fx - x0, ty = fy - y0;
                        double m = (mean[y0, x0, c] * (1 - tx) + mean[y0, x1, c] * tx) * (1 - ty)
                            + (mean[y1, x0, c] * (1 - tx) + mean[y1, x1, c] * tx) * ty;
                        gains[i + c] = (float)(top[c] / Math.Max(1, m));
                    }
                    gains[i + 3] = 1;
                }
            }
            return gains;
        }

        /// <summary>
        /// The mean of each RGB32 colour byte's 3x3 neighbourhood (cut at the borders).
        /// </summary>
        private static byte[] BoxBlur(byte[] px, int w, int h)
        {
            var blur = new byte[px.Length];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        int sum = 0, n = 0;
                        for (int yy = Math.Max(0, y - 1); yy <= Math.Min(h - 1, y + 1); yy++)
                            for (int xx = Math.Max(0, x - 1); xx <= Math.Min(w - 1, x + 1); xx++, n++)
                                sum += px[(yy * w + xx) * 4 + c];
                        blur[(y * w + x) * 4 + c] = (byte)(sum / n);
                    }
            return blur;
        }

        /// <summary>
        /// Moves the colour bytes by weight towards the blurred ones; a negative weight moves
        /// them away (unsharp masking).
        /// </summary>
        private static void Blend(byte[] px, byte[] blur, double weight)
        {
            for (int i = 0; i < px.Length; i++)
                if ((i & 3) != 3)
                    px[i] = FilterUtil.Clamp(px[i] + weight * (blur[i] - px[i]));
        }

        /// <summary>
        /// Turns the colours by hue degrees around the grey axis and scales their distance from
        /// grey by factor (saturation 64 is 1).
        /// </summary>
        private static void HueSaturation(byte[] px, int hue, double factor)
        {
            double c = factor * Math.Cos(hue * Math.PI / 180), s = factor * Math.Sin(hue * Math.PI / 180);
            double[] m =
            {
                .299 + .701 * c + .168 * s, .587 - .587 * c + .330 * s, .114 - .114 * c - .497 * s,
                .299 - .299 * c - .328 * s, .587 + .413 * c + .035 * s, .114 - .114 * c + .292 * s,
                .299 - .300 * c + 1.25 * s, .587 - .588 * c - 1.05 * s, .114 + .886 * c - .203 * s
            };
            for (int i = 0; i < px.Length; i += 4)
            {
                double r = px[i + 2], g = px[i + 1], b = px[i];
                px[i + 2] = FilterUtil.Clamp(m[0] * r + m[1] * g + m[2] * b);
                px[i + 1] = FilterUtil.Clamp(m[3] * r + m[4] * g + m[5] * b);
                px[i] = FilterUtil.Clamp(m[6] * r + m[7] * g + m[8] * b);
            }
        }

        /// <summary>
        /// Brightens towards the corners: with r the distance from the centre (1 at a corner),
        /// the gain rises from 1 at r = lower to 1 + power at r = higher, along t^(1 + inner)
        /// of the part t of that way.
        /// </summary>
        private static void Vignetting(byte[] px, int w, int h, double lower, double higher, double power, double inner)
        {
            double cx = (w - 1) / 2.0, cy = (h - 1) / 2.0, corner = Math.Sqrt(cx * cx + cy * cy);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    double r = Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) / Math.Max(1, corner);
                    double t = Math.Min(1, Math.Max(0, (r - lower) / Math.Max(1e-6, higher - lower)));
                    double gain = 1 + power * Math.Pow(t, 1 + inner);
                    int i = (y * w + x) * 4;
                    for (int c = 0; c < 3; c++)
                        px[i + c] = FilterUtil.Clamp(px[i + c] * gain);
                }
        }

        /// <summary>
        /// Keystone correction: each picture row is scaled horizontally about the centre (moved
        /// by offsetX/offsetY parts of the size), by 1 + strength/256 per half height above the
        /// centre, less below it; pixels from outside the frame are black.
        /// </summary>
        private static byte[] Perspective(byte[] px, int w, int h, int strength, double offsetX, double offsetY)
        {
            var result = new byte[px.Length];
            double cx = w * (0.5 + offsetX), cy = h * (0.5 + offsetY);
            for (int row = 0; row < h; row++)
            {
                // RGB32 rows are bottom-up: memory row 0 is the picture's bottom row.
                int y = h - 1 - row;
                double scale = 1 + strength / 256.0 * (cy - y) / (h / 2.0);
                for (int x = 0; x < w; x++)
                {
                    int sx = (int)Math.Round(cx + (x - cx) * scale);
                    int i = (row * w + x) * 4;
                    if (sx >= 0 && sx < w)
                        Array.Copy(px, (row * w + sx) * 4, result, i, 4);
                    else
                        result[i + 3] = 255;
                }
            }
            return result;
        }
    }
}
