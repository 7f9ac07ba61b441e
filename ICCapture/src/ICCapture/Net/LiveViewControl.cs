using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BRARERIX.Image;
using PluginInterface;

namespace ICCapture.Net
{
    /// <summary>
    /// The live video area. It paints the current frame fitted into the control, turned and
    /// mirrored as ImageUtil.TransformBitmap does (clockwise by Angle, then top to bottom for
    /// VFlip, then left to right for HFlip), and then raises RenderOverlay with a renderer in
    /// window coordinates. While Message is set it shows the message instead of the frame.
    /// Frames may be set from any thread.
    /// </summary>
    public class LiveViewControl : Control
    {
        private readonly object _sync = new object();
        private Bitmap _frame;
        private Bitmap _buffer;
        private string _message;
        private float _angle;
        private bool _vflip;
        private bool _hflip;

        public LiveViewControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Opaque, true);
            BackColor = Color.FromArgb(32, 32, 32);
            ForeColor = Color.White;
        }

        public event EventHandler<RenderOverlayEventArgs> RenderOverlay;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                Invalidate();
            }
        }

        /// <summary>
        /// A text drawn at the top left over the frame, or null.
        /// </summary>
        public string DebugText { get; set; }

        public float Angle { get { return _angle; } }
        public bool VFlip { get { return _vflip; } }
        public bool HFlip { get { return _hflip; } }

        public void SetTransform(float angle, bool vflip, bool hflip)
        {
            lock (_sync)
            {
                _angle = angle;
                _vflip = vflip;
                _hflip = hflip;
            }
            Invalidate();
        }

        /// <summary>
        /// Copies the frame (its buffer belongs to the driver) as the one to paint next.
        /// </summary>
        public void SetFrame(ImageDescriptor image)
        {
            lock (_sync)
            {
                var old = _frame;
                image.CreateRGB32Bitmap(ref _frame, false);
                if (old != null && old != _frame)
                    old.Dispose();
            }
        }

        /// <summary>
        /// Runs the action with the current frame (null if none) while no new frame can be set.
        /// </summary>
        public void UseFrame(Action<Bitmap> action)
        {
            lock (_sync)
            {
                action(_frame);
            }
        }

        public PointF WindowPointFromDataPoint(PointF p)
        {
            return Map(p, false);
        }

        public PointF DataPointFromWindowPoint(PointF p)
        {
            return Map(p, true);
        }

        private PointF Map(PointF p, bool inverse)
        {
            var points = new[] { p };
            lock (_sync)
            {
                using (var m = ImageToWindow())
                {
                    if (inverse)
                        m.Invert();
                    m.TransformPoints(points);
                }
            }
            return points[0];
        }

        /// <summary>
        /// The mapping from frame pixels to window pixels; the identity without a frame.
        /// </summary>
        private Matrix ImageToWindow()
        {
            var m = new Matrix();
            if (_frame == null || ClientSize.Width <= 0 || ClientSize.Height <= 0)
                return m;
            float w = _frame.Width, h = _frame.Height;
            double rad = _angle * Math.PI / 180;
            float turnedW = (float)(Math.Abs(w * Math.Cos(rad)) + Math.Abs(h * Math.Sin(rad)));
            float turnedH = (float)(Math.Abs(w * Math.Sin(rad)) + Math.Abs(h * Math.Cos(rad)));
            float scale = Math.Min(ClientSize.Width / turnedW, ClientSize.Height / turnedH);
            m.Translate(-w / 2, -h / 2, MatrixOrder.Append);
            m.Rotate(_angle, MatrixOrder.Append);
            m.Scale(_hflip ? -scale : scale, _vflip ? -scale : scale, MatrixOrder.Append);
            m.Translate(ClientSize.Width / 2f, ClientSize.Height / 2f, MatrixOrder.Append);
            return m;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (ClientSize.Width <= 0 || ClientSize.Height <= 0)
                return;
            if (_buffer == null || _buffer.Size != ClientSize)
            {
                if (_buffer != null)
                    _buffer.Dispose();
                _buffer = new Bitmap(ClientSize.Width, ClientSize.Height, PixelFormat.Format32bppArgb);
            }

            using (var g = Graphics.FromImage(_buffer))
            {
                g.Clear(BackColor);
                string message = _message;
                if (message != null)
                {
                    TextRenderer.DrawText(g, message, Font, ClientRectangle, ForeColor,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
                }
                else
                {
                    lock (_sync)
                    {
                        if (_frame != null)
                        {
                            using (var m = ImageToWindow())
                            {
                                g.Transform = m;
                                g.DrawImage(_frame, 0, 0, _frame.Width, _frame.Height);
                                g.ResetTransform();
                            }
                        }
                    }
                    if (DebugText != null)
                        TextRenderer.DrawText(g, DebugText, Font, new Point(4, 4), Color.Yellow);
                }
            }

            using (var renderer = new LiveViewRenderer(_buffer))
            {
                if (RenderOverlay != null)
                    RenderOverlay(this, new RenderOverlayEventArgs(renderer));
            }
            e.Graphics.DrawImageUnscaled(_buffer, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_buffer != null)
                    _buffer.Dispose();
                lock (_sync)
                {
                    if (_frame != null)
                        _frame.Dispose();
                    _frame = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
