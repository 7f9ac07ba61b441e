using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Ui.Controls;
using ICCapture.Net;
using ImageSource;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon button whose drop-down page shows the elements of a group of properties, one row
    /// per element interface, and writes the user's changes to the device.
    /// </summary>
    public class MenuPropertyPageButton : MenuButton
    {
        private readonly List<PropertyElementRow> _rows = new List<PropertyElementRow>();

        /// <summary>
        /// Rebuilds the page: a heading per property, then a row for each interface of its elements
        /// whose ID is not in ignore.
        /// </summary>
        public void Update(IMainView view, List<Property> props, List<PropertyElementID> ignore)
        {
            SubItems.Clear();
            _rows.Clear();
            foreach (var property in props)
            {
                var elements = property.Elements.Where(el => ignore == null || !ignore.Contains(el.ID)).ToList();
                if (elements.Count == 0)
                    continue;
                SubItems.Add(new MenuLabel { Text = property.Name });
                foreach (var element in elements)
                {
                    foreach (var itf in element.Interfaces)
                    {
                        var row = new PropertyElementRow(property.Category, property.Name, element.Name, itf) { Width = 360 };
                        row.ValueChanged += Row_ValueChanged;
                        _rows.Add(row);
                        SubItems.Add(new MenuControlItem(row));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the current value of the rows of that interface (all rows for null), e.g. after
        /// the device changed it.
        /// </summary>
        public void UpdateRows(PropertyInterface itf)
        {
            foreach (var row in _rows.Where(r => itf == null || r.Interface == itf))
                row.UpdateValue();
        }

        private void Row_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyDialogDesign.PropertyDialogController.Write(e.Interface, e.Value, _rows);
        }
    }
}
