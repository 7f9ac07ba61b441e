using System;
using System.Windows.Forms;
using PluginInterface;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item that lets the user pick one of a list of items (a drop-down list below its
    /// caption).
    /// </summary>
    public class MenuListButton : MenuCaptionItem, IMenuListButton
    {
        public MenuListButton()
            : base(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 })
        {
            List.SelectedIndexChanged += (s, e) => { if (SelectedIndexChanged != null) SelectedIndexChanged(this, e); };
        }

        private ComboBox List { get { return (ComboBox)Editor; } }

        /// <summary>
        /// The width of the drop-down list in pixels.
        /// </summary>
        public int ListWidth
        {
            get { return List.Width; }
            set { List.Width = value; }
        }

        public ComboBox.ObjectCollection Items { get { return List.Items; } }

        public int SelectedIndex
        {
            get { return List.SelectedIndex; }
            set { List.SelectedIndex = value; }
        }

        public object SelectedItem
        {
            get { return List.SelectedItem; }
            set { List.SelectedItem = value; }
        }

        public event EventHandler SelectedIndexChanged;
    }
}
