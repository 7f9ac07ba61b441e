using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Ui.Controls;
using ImageSource;

namespace PropertyDialogDesign
{
    /// <summary>
    /// Fills a property dialog view from a device's properties and writes the user's changes to
    /// the device. Each property becomes a page of its category, with one control per interface
    /// of each of its elements.
    /// </summary>
    internal class PropertyDialogController
    {
        private readonly PropertyDialogView _view;
        private readonly VideoCaptureDevice _device;

        public PropertyDialogController(PropertyDialogView view, VideoCaptureDevice device)
        {
            _view = view;
            _device = device;

            _view.LoadItems += View_LoadItems;
            _view.PropertyValueChanged += View_PropertyValueChanged;
            _view.UpdateClicked += View_UpdateClicked;
            _view.SetDefaultValuesClicked += View_SetDefaultValuesClicked;
            _view.DescriptionUpdate += View_DescriptionUpdate;
            _view.SearchTextChanged += View_SearchTextChanged;
        }

        /// <summary>
        /// When false, DescriptionUpdate leaves the description unset.
        /// </summary>
        public bool DescriptionEnabled { get; set; } = true;

        /// <summary>
        /// The display name of a property category in the current language, from the key
        /// "PropertyCategory_" + the name with spaces as "_"; the name itself when there is none.
        /// </summary>
        public static string GetLocalized(string category)
        {
            string key = "PropertyCategory_" + category.Replace(' ', '_');
            return ICCapture.Net.Localization.ResourceManager.GetString(key) ?? category;
        }

        private void View_LoadItems(object sender, LoadEventArgs e)
        {
            var categories = _device.Properties
                .GroupBy(p => p.Category)
                .Select(g => new PropertyCategory(g.Key, g.ToList()))
                .ToList();

            _view.BeginUpdate();
            foreach (var category in categories)
            {
                foreach (var property in category.Properties)
                {
                    foreach (var element in property.Elements)
                    {
                        foreach (var itf in element.Interfaces)
                        {
                            AddCtrl(category.Name, property.Name, element.Name, itf);
                        }
                    }
                }
            }
            _view.UpdateLayout(categories);
            _view.EndUpdate();
        }

        private void AddCtrl(string category, string page, string name, PropertyInterface itf)
        {
            var abs = itf as AbsoluteValueInterface;
            var range = itf as RangeInterface;
            var sw = itf as SwitchInterface;
            var list = itf as ListValueInterface;
            var button = itf as ButtonInterface;
            if (abs != null)
                _view.AddAbsValueCtrl(category, page, name, abs, itf.Available, true);
            else if (range != null)
                _view.AddRangeCtrl(category, page, name, range, itf.Available, true);
            else if (sw != null)
                _view.AddSwitchCtrl(category, page, name, sw, itf.Available, true);
            else if (list != null)
                _view.AddMapStringCtrl(category, page, name, list, itf.Available, true);
            else if (button != null)
                _view.AddButtonCtrl(category, page, name, button, itf.Available, true);
        }

        private void View_PropertyValueChanged(object sender, BRARERIX.Ui.Controls.PropertyChangedEventArgs e)
        {
            Write(e.Interface, e.Value, _view.AllElements);
        }

        /// <summary>
        /// Writes a control's value to its interface (a button's row pushes it) and shows the rows'
        /// current values. The change can alter the other interfaces of its property (e.g. the
        /// absolute value of a range, or the value after an Auto switch), which are read again,
        /// and the availability of other rows. Other interfaces are not read again: reading the
        /// frame rate and binning lists selects their defaults, which changes the video format.
        /// </summary>
        internal static void Write(PropertyInterface itf, object value, IEnumerable<PropertyElementRow> rows)
        {
            var abs = itf as AbsoluteValueInterface;
            var range = itf as RangeInterface;
            var sw = itf as SwitchInterface;
            var list = itf as ListValueInterface;
            var button = itf as ButtonInterface;
            if (abs != null)
                abs.Value = Convert.ToDouble(value);
            else if (range != null)
                range.Value = Convert.ToInt32(value);
            else if (sw != null)
                sw.Switch = Convert.ToBoolean(value);
            else if (list != null)
                list.Value = Convert.ToString(value);
            else if (button != null)
                button.Push();

            foreach (var row in rows)
            {
                if (row.Interface != itf && row.Interface.Element.Property == itf.Element.Property)
                    row.Interface.Update();
                row.UpdateValue();
            }
        }

        private void View_UpdateClicked(object sender, EventArgs e)
        {
            UpdateRows();
        }

        private void View_SetDefaultValuesClicked(object sender, EventArgs e)
        {
            _device.ResetProperties();
            UpdateRows();
        }

        private void View_DescriptionUpdate(object sender, BRARERIX.Ui.Controls.PropertyChangedEventArgs e)
        {
            if (DescriptionEnabled && e.Interface != null)
                e.Description = e.Interface.Element.Property.Name + ": " + e.Interface.Element.Name;
        }

        /// <summary>
        /// Shows only the rows whose name or page contains the text (any case).
        /// </summary>
        private void View_SearchTextChanged(object sender, SearchEventArgs e)
        {
            foreach (var row in _view.AllElements)
            {
                row.Visible = e.Text.Length == 0
                    || row.Text.IndexOf(e.Text, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || row.Page.IndexOf(e.Text, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }

        private void UpdateRows()
        {
            foreach (var row in _view.AllElements)
            {
                row.Interface.Update();
                row.UpdateValue();
            }
        }
    }
}
