// Stand-in for DevComponents.DotNetBar (the ribbon UI library, which cannot be had here):
// the item collection of ribbon bars and items; it places the items' controls in its host.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// An ordered list of items. When it has a host control, the items' controls are kept in the
    /// host in the same order.
    /// </summary>
    public class SubItemsCollection : Collection<BaseItem>
    {
        private readonly Control _host;

        public SubItemsCollection(Control host)
        {
            _host = host;
        }

        /// <summary>
        /// The item with the name, or null.
        /// </summary>
        public BaseItem this[string name]
        {
            get { return this.FirstOrDefault(i => i.Name == name); }
        }

        protected override void InsertItem(int index, BaseItem item)
        {
            item.Owner?.Remove(item);
            base.InsertItem(index, item);
            item.Owner = this;
            if (_host != null)
            {
                _host.Controls.Add(item.Control);
                _host.Controls.SetChildIndex(item.Control, index);
            }
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.Owner = null;
            _host?.Controls.Remove(item.Control);
        }

        protected override void ClearItems()
        {
            while (Count > 0)
                RemoveItem(Count - 1);
        }

        protected override void SetItem(int index, BaseItem item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }
    }
}
