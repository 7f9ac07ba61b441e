/*
 * Stacks a caption label above an editor control in a top-down, non-wrapping, auto-sizing flow
 * panel that the base item hosts; subclasses pass their editor in and reach it through Editor.
 */
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item made of a caption (Text, with an optional image before it) above an editor
    /// control.
    /// </summary>
    public class MenuCaptionItem : BaseItem
    {
        private const int ImageSize = 16;
        private readonly Label _caption = new Label { AutoSize = true, TextAlign = ContentAlignment.MiddleLeft, ImageAlign = ContentAlignment.MiddleLeft, Margin = new Padding(0) };

        protected MenuCaptionItem(Control editor)
            : base(new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Margin = new Padding(2)
            })
        {
            Editor = editor;
            editor.Margin = new Padding(0, 1, 0, 1);
            Control.Controls.Add(_caption);
            Control.Controls.Add(editor);
        }

        protected Control Editor { get; private set; }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                // The caption copies the hosting control's text after the base setter ran, so it
                // shows what the base stored there.
                _caption.Text = Control.Text;
            }
        }

        /// <summary>
        /// The image, shown small before the caption.
        /// </summary>
        public System.Drawing.Image Image
        {
            get { return _caption.Image; }
            set
            {
                // The caption holds a 16 by 16 copy, so the getter returns that copy rather than
                // the given image. The 18-pixel left padding puts the text after the image, and
                // the minimum height keeps the label at least as tall as the image.
                _caption.Image = value == null ? null : new Bitmap(value, ImageSize, ImageSize);
                _caption.Padding = new Padding(value == null ? 0 : ImageSize + 2, 0, 0, 0);
                _caption.MinimumSize = new Size(0, value == null ? 0 : ImageSize);
            }
        }
    }
}
