/*
 * A property dialog whose rows are built by the Add*Ctrl methods, all through AddRow, into one
 * list that UpdateLayout then lays out as one tab per category, with rows grouped under a bold
 * heading per page. Reset empties the list and the tabs and raises LoadItems so the controller can
 * add the rows again. Button clicks, search text and row value changes go out as events, while the
 * controller calls back through UpdateRows and UpdateLayout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BRARERIX.Ui;
using BRARERIX.Ui.Controls;
using ImageSource;
using PropertyDialogDesign;

namespace ICCapture.Net
{
    /// <summary>
    /// The device's property dialog: a tab per category, in which each page (property) has a
    /// heading above the rows of its element interfaces.
    /// </summary>
    internal class PropertyDialog : Form, PropertyDialogView
    {
        private readonly TabControl _categories = new TabControl { Dock = DockStyle.Fill };
        private readonly TextBox _search = new TextBox { Dock = DockStyle.Top };
        /// <summary>
        /// Holds every added row whether or not it is on a tab yet; UpdateLayout, UpdateRows and
        /// AllElements all read this list.
        /// </summary>
        private readonly List<PropertyElementRow> _rows = new List<PropertyElementRow>();

        public PropertyDialog()
        {
            Text = "Properties";
            ClientSize = new Size(440, 520);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            var update = new Button { Text = "Update", AutoSize = true };
            var defaults = new Button { Text = "Default", AutoSize = true };
            var close = new Button { Text = "Close", AutoSize = true };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom };
            buttons.Controls.AddRange(new Control[] { close, defaults, update });
            // Docked controls are laid out from the last added, so the buttons take the bottom and
            // the search box the top before the tab control fills what is left.
            Controls.Add(_categories);
            Controls.Add(_search);
            Controls.Add(buttons);

            update.Click += (s, e) => { if (UpdateClicked != null) UpdateClicked(this, EventArgs.Empty); };
            defaults.Click += (s, e) => { if (SetDefaultValuesClicked != null) SetDefaultValuesClicked(this, EventArgs.Empty); };
            close.Click += (s, e) => Close();
            // Raised on each edit, carrying the box's whole current text.
            _search.TextChanged += (s, e) => { if (SearchTextChanged != null) SearchTextChanged(this, new SearchEventArgs(_search.Text)); };
            _categories.SelectedIndexChanged += (s, e) =>
            {
                var tab = _categories.SelectedTab;
                // Takes the tab's shown text, which UpdateLayout sets from GetLocalized of the
                // category name.
                SelectedCategory = tab == null ? null : tab.Text;
            };
        }

        public event EventHandler<LoadEventArgs> LoadItems;
        public event EventHandler<BRARERIX.Ui.Controls.PropertyChangedEventArgs> PropertyValueChanged;
        public event EventHandler UpdateClicked;
        public event EventHandler SetDefaultValuesClicked;
        public event EventHandler<BRARERIX.Ui.Controls.PropertyChangedEventArgs> DescriptionUpdate;
        public event EventHandler<SearchEventArgs> SearchTextChanged;

        public string SelectedCategory { get; set; }

        public IEnumerable<PropertyElementRow> AllElements
        {
            get { return _rows; }
        }

        /// <summary>
        /// Removes every row and has the controller load the properties again.
        /// </summary>
        public void Reset()
        {
            _rows.Clear();
            _categories.TabPages.Clear();
            if (LoadItems != null)
                LoadItems(this, new LoadEventArgs());
        }

        /// <summary>
        /// Shows the current values of the rows the filter accepts (all for null).
        /// </summary>
        public void UpdateRows(Func<PropertyElementRow, bool> filter)
        {
            // A null filter selects every row.
            foreach (var row in _rows.Where(r => filter == null || filter(r)))
                row.UpdateValue();
        }

        /// <summary>
        /// Makes a tab page per category holding its rows, grouped by page.
        /// </summary>
        public void UpdateLayout(List<PropertyCategory> Categories)
        {
            // Rebuilds all tabs from _rows, so it must run after rows are added or removed for the
            // change to show.
            _categories.TabPages.Clear();
            foreach (var category in Categories)
            {
                var rows = _rows.Where(r => r.Category == category.Name).ToList();
                // A category with no rows gets no tab; with categories A (2 rows) and B (none),
                // one tab appears.
                if (rows.Count == 0)
                    continue;
                var list = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
                // GroupBy keeps pages in the order their first row was added, and rows in added
                // order within each page.
                foreach (var page in rows.GroupBy(r => r.Page))
                {
                    list.Controls.Add(new Label { Text = page.Key, AutoSize = true, Font = new Font(Font, FontStyle.Bold), Margin = new Padding(3, 8, 3, 2) });
                    foreach (var row in page)
                    {
                        // A fixed width keeps rows aligned inside the 440-wide client area,
                        // leaving room for margins and a scroll bar.
                        row.Width = 390;
                        list.Controls.Add(row);
                    }
                }
                // A null category name becomes an empty string before it is localized.
                var tab = new TabPage(PropertyDialogController.GetLocalized(category.Name ?? string.Empty));
                tab.Controls.Add(list);
                _categories.TabPages.Add(tab);
            }
        }

        public void UpdateTableLayout(AccordionPage page) { }
        /// <summary>
        /// BeginUpdate and EndUpdate must be called in pairs.
        /// </summary>
        public void BeginUpdate() { SuspendLayout(); }
        public void EndUpdate() { ResumeLayout(); }
        public void BeginPageUpdate() { }
        public void EndPageUpdate() { }

        public void RemoveCategory(string name)
        {
            // Removes rows from the list only; their tab stays until the next UpdateLayout.
            _rows.RemoveAll(r => r.Category == name);
        }

        public void AddAbsValueCtrl(string category, string page, string name, AbsoluteValueInterface itf, bool available, bool visible) { AddRow(category, page, name, itf, available, visible); }
        public void AddRangeCtrl(string category, string page, string name, RangeInterface itf, bool available, bool visible) { AddRow(category, page, name, itf, available, visible); }
        public void AddSwitchCtrl(string category, string page, string name, SwitchInterface itf, bool available, bool visible) { AddRow(category, page, name, itf, available, visible); }
        public void AddMapStringCtrl(string category, string page, string name, ListValueInterface itf, bool available, bool visible) { AddRow(category, page, name, itf, available, visible); }
        public void AddButtonCtrl(string category, string page, string name, ButtonInterface itf, bool available, bool visible) { AddRow(category, page, name, itf, available, visible); }

        private void AddRow(string category, string page, string name, PropertyInterface itf, bool available, bool visible)
        {
            var row = new PropertyElementRow(category, page, name, itf) { Visible = visible };
            // A row is enabled only if its constructor left it enabled and the element is
            // available.
            row.Enabled = row.Enabled && available;
            // Passes the row's event arguments on unchanged, with the dialog as sender.
            row.ValueChanged += (s, e) => { if (PropertyValueChanged != null) PropertyValueChanged(this, e); };
            _rows.Add(row);
        }
    }
}
