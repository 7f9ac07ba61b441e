// Stand-in for DevComponents.DotNetBar (the ribbon UI library, which cannot be had here):
// BaseItem, the base of the ribbon items, shown as a plain WinForms control.
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// A ribbon item. Each item is shown by one WinForms control, which the item's collection
    /// places in its host (a ribbon bar, a container or a drop-down).
    /// </summary>
    public class BaseItem
    {
        private string _text = string.Empty;

        /// <param name="control">The control that shows the item.</param>
        /// <param name="subItemHost">The control that shows the sub items, or null when the item
        /// shows them itself.</param>
        protected BaseItem(Control control, Control subItemHost = null)
        {
            Control = control;
            SubItems = new SubItemsCollection(subItemHost);
            Control.Click += (s, e) => OnClick(e);
        }

        /// <summary>
        /// The control that shows the item.
        /// </summary>
        public Control Control { get; private set; }

        public string Name
        {
            get { return Control.Name; }
            set { Control.Name = value; }
        }

        /// <summary>
        /// The text; markup tags such as "&lt;expand/&gt;" are not shown.
        /// </summary>
        public virtual string Text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                Control.Text = Regex.Replace(_text, "<[^>]*>", string.Empty).Trim();
            }
        }

        public bool Enabled
        {
            get { return Control.Enabled; }
            set { Control.Enabled = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Control.Visible = value; }
        }
        private bool _visible = true;

        /// <summary>
        /// The items shown by this item, e.g. the drop-down of a button.
        /// </summary>
        public SubItemsCollection SubItems { get; private set; }

        /// <summary>
        /// The collection that holds this item, or null.
        /// </summary>
        public SubItemsCollection Owner { get; internal set; }

        public event EventHandler Click;

        protected virtual void OnClick(EventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }
}
