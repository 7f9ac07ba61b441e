namespace GraphicsGui
{
    using Rendering;
    using System;
    using System.Drawing;
    using System.Linq;

    /// <summary> A label. Wow. </summary>
    public class MyLabel : MyGadget
    {
        /// <summary> Constructor. </summary>
        /// <param name="text"> The text. </param>
        public MyLabel(string text) : base(text)
        {
            Size = new Size(200, 30);
            AutoSize = true;
            TextAlign = ContentAlignment.TopLeft;
        }

        /// <summary> Gets or sets the text alignment. </summary>
        /// <value> The text alignment. </value>
        public virtual ContentAlignment TextAlign { get; set; }
        /// <summary> Gets or sets a value indicating whether the automatic size. </summary>
        /// <value> true if automatic size, false if not. </value>
        public virtual bool AutoSize { get; set; }

        /// <summary> The internal font. </summary>
        protected IFont _internalFont;

        /// <summary> Gets the internal font. </summary>
        /// <value> The internal font. </value>
        public IFont InternalFont
        {
            get { return _internalFont; }
        }

        /// <summary> The size of the text. </summary>
        protected SizeF _textSize;
        /// <summary> True if this object is dirty. </summary>
        protected volatile bool _dirty = true;

        /// <summary> Updates the internal. </summary>
        /// <param name="renderer"> The renderer. </param>
        public void UpdateInternal(IRenderer renderer)
        {
            if (_dirty)
            {
                // The font is reloaded and the text remeasured only while dirty; setting Font or
                // calling Reset marks it dirty again.
                _internalFont = renderer.LoadFont(this.Font.Name, this.Font.Size, this.Font.Style);
                // This measurement covers the text at update time; OnPaint overwrites the size
                // with a per-line measurement after applying the data source.
                _textSize = renderer.MeasureString(Text, _internalFont);
                _dirty = false;
            }
        }

        /// <summary> Resets. </summary>
        /// <param name="renderer"> The renderer to reset. </param>
        public override void Reset(IRenderer renderer)
        {
            _dirty = true;
            UpdateInternal(renderer);
        }

        /// <summary> Gets and sets the font. </summary>
        /// <value> The font. </value>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                _dirty = true;
            }
        }

        /// <summary> Gets and sets the text size. </summary>
        /// <value> The size of the text. </value>
        public SizeF TextSize
        {
            get
            {
                return _textSize;
            }
            protected set
            {
                _textSize = value;
            }
        }

        /// <summary> Executes the paint action. </summary>
        /// <param name="renderer"> The renderer. </param>
        public override void OnPaint(IRenderer renderer)
        {
            UpdateInternal(renderer);

            // These renderer states are set on each paint because other gadgets may leave
            // different values on the shared renderer.
            renderer.Blending = BlendMode.Additive;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Rotation = 0;

            // A data source takes precedence over Text and is re-read on every paint.
            if (DataSource != null)
            {
                this.Text = DataSource.ToString();
            }

            // The query is deferred, so every enumeration below (Count, Max, Sum, foreach)
            // re-splits the text and measures each line twice more; each line is measured six or
            // more times per paint.
            var lines =
                from line in Text.Split('\n')
                select new
                {
                    Text = line,
                    Width = renderer.MeasureString(line, _internalFont).Width,
                    Height = renderer.MeasureString(line, _internalFont).Height,
                };

            // Spacing applies only to multi-line text: a single line keeps its measured height,
            // while two lines of height 20 with spacing 1.1 sum to 44.
            var linespacing = lines.Count() > 1 ? _lineSpacing : 1;

            // Split always yields at least one element, so Max never sees an empty sequence; an
            // empty Text gives one line of width zero.
            var w = lines.Max((li) => li.Width);
            var h = lines.Sum((li) => li.Height * linespacing);

            _textSize.Width = w;
            _textSize.Height = h;
            
            // The width includes left and right padding and the height top and bottom padding, so
            // the padded text fits the box.
            if (AutoSize 
                && (Size.Width != (int)_textSize.Width + Padding.Left + Padding.Right
                || Size.Height != (int)_textSize.Height + Padding.Top + Padding.Bottom))
            {
                // Resizing only when the size differs avoids assigning Size on every frame.
                Size = new Size(
                    (int)_textSize.Width + Padding.Left + Padding.Right,
                    (int)_textSize.Height + Padding.Top + Padding.Bottom);
            }

            DrawGadgetBackground(this, renderer);
            
            // Color alpha is scaled into 0..1 and multiplied by the gadget alpha; a color alpha of
            // 128 with gadget alpha 0.5 gives about 0.25.
            renderer.Alpha = Color.A / 255f * Alpha;
            renderer.Color = Color;

            // Alignments outside the listed cases leave y and x at zero.
            float y = 0;

            switch (TextAlign)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    y = Padding.Top;
                    break;
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    // Size.Height / 2 is integer division, so an odd height drops half a pixel
                    // before centring.
                    y = (Size.Height / 2) - _textSize.Height / 2 + Padding.Top;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = Size.Height - _textSize.Height;
                    break;
            }

            foreach (var line in lines)
            {
                float x = 0;
                switch (TextAlign)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        x = Padding.Left;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        // Right alignment ignores the right padding, so the line ends exactly at
                        // the gadget edge.
                        x = Size.Width - line.Width;
                        break;
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        x = (Size.Width / 2) - (line.Width / 2) + Padding.Left;
                        break;
                }

                renderer.DrawText(line.Text, x, y, _internalFont);
                y += line.Height * linespacing;
            }
        }
        /// <summary> Gets the line spacing. </summary>
        /// <value> The line spacing. </value>
        public float LineSpacing { get { return _lineSpacing; } }

        /// <summary> The line spacing. </summary>
        protected float _lineSpacing = 1.1f;
    }

    /// <summary> A textbox gadget. </summary>
    public class MyTextBox : MyLabel
    {
    	/// <summary> The caret blink timer. </summary>
        private System.Threading.Timer _timer;
        /// <summary> True to show, false to hide the caret. </summary>
		private bool _showCaret = false;

		/// <summary> Constructor. </summary>
        /// <param name="text"> The text. </param>
		public MyTextBox(string text)
            : base(text)
        {
            Size = new Size(200, 30);
            AutoSize = true;
            TextAlign = ContentAlignment.TopLeft;

            // The callback runs on a thread-pool thread, so _showCaret is toggled without
            // synchronisation with painting.
            _timer = new System.Threading.Timer((o) =>
            {
                _showCaret = !_showCaret;

                // The timer is one-shot and rearms itself only while focused; once focus is lost
                // the blinking stops until Focus is set true again.
                if (Focus)
                {
                    _timer.Change(500, System.Threading.Timeout.Infinite);
                }
            });

            _timer.Change(500, System.Threading.Timeout.Infinite);
        }

        /// <summary> Gets and sets the Focus. </summary>
        /// <value> The focus. </value>
        public override bool Focus
        {
            get
            {
                return base.Focus;
            }
            set
            {
                base.Focus = value;
                // The null check matters because the base constructor may set Focus before _timer
                // is assigned.
                if (value && _timer != null)
                {
                    _timer.Change(500, System.Threading.Timeout.Infinite);
                }
            }
        }

        /// <summary> Gets a character. </summary>
        /// <param name="e"> A KeyEventArgs to process. </param>
        /// <returns> The character. </returns>
        static char getChar(System.Windows.Forms.KeyEventArgs e)
        {
            int code = e.KeyValue;
            // Key codes 65 to 90 are the letters A to Z; adding 32 gives lower case when Shift is
            // not held, and other keys are returned unchanged.
            if (!e.Shift && code >= (int)System.Windows.Forms.Keys.A && code <= (int)System.Windows.Forms.Keys.Z)
            {
                return (char)(code + 32);
            }
            return (char)code;
        }

        /// <summary> Executes the key down action. </summary>
        /// <param name="e"> A System.Windows.Forms.KeyEventArgs to process. </param>
        public override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            return;
        }
        /// <summary> Executes the mouse click action. </summary>
        /// <param name="e"> A System.Windows.Forms.MouseEventArgs to process. </param>
        public override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseClick(e);
        }

        /// <summary> Executes the paint action. </summary>
        /// <param name="renderer"> The renderer. </param>
        public override void OnPaint(IRenderer renderer)
        {
            UpdateInternal(renderer);

            if (DataSource != null)
            {
                this.Text = DataSource.ToString();
            }

            // The height of "W" serves as a minimum line height, so an empty line still takes up a
            // full row.
            var minSize = renderer.MeasureString("W", _internalFont);

            var lines =
                from line in Text.Split('\n')
                select
                new
                {
                    Text = line,
                    Width = renderer.MeasureString(line, _internalFont).Width,
                    Height = Math.Max(minSize.Height, renderer.MeasureString(line, _internalFont).Height),
                };

            var linespacing = lines.Count() > 1 ? _lineSpacing : 1;

            var w = lines.Max((li) => li.Width);
            var h = lines.Sum((li) => li.Height * linespacing);
            TextSize = new SizeF(w, h);

            if (AutoSize)
            {
                // Like the label, this size includes the padding on each side.
                Size = new Size((int)_textSize.Width + Padding.Left + Padding.Right, (int)_textSize.Height + Padding.Top + Padding.Bottom);
            }

            // The focus colour is applied only for the background draw and then restored, so the
            // stored BorderColor never changes.
            var oldBorder = BorderColor;
            if (Focus)
            {
                this.BorderColor = Color.FromArgb(53, 155, 255);
            }
            DrawGadgetBackground(this, renderer);
            if (Focus)
            {
                this.BorderColor = oldBorder;
            }

            renderer.Alpha = Color.A / 255f * Alpha;
            renderer.Color = Color;

            float y = 0;

            switch (TextAlign)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    y = Padding.Top;
                    break;
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    // Middle alignment adds top padding before halving, so only half of it offsets
                    // the text.
                    y = ((Size.Height + Padding.Top) / 2) - _textSize.Height / 2;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = Size.Height + Padding.Top - _textSize.Height;
                    break;
            }

            foreach (var line in lines)
            {
                float x = 0;
                switch (TextAlign)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        x = Padding.Left;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        x = Size.Width - Padding.Left - line.Width;
                        break;
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        // Centring subtracts the left padding from the width instead of adding it
                        // as an offset.
                        x = (Size.Width - Padding.Left) / 2 - line.Width / 2;
                        break;
                }

                renderer.DrawText(line.Text, x, y, _internalFont);

                y += line.Height * linespacing;
            }
        }
    }
}
