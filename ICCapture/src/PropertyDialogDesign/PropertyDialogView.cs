/*
 * Abstracts the property dialog's controls so that a presenter can fill and refresh them. The
 * dialog raises events for loading items, value changes, update and default-value clicks,
 * description updates and search text. Add members place one control per device interface under a
 * category and a page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BRARERIX.Ui.Controls;

namespace PropertyDialogDesign
{
    /// <summary>
    /// Abstract identifier for the graphical components enclosing this dialog
    /// </summary>
    interface PropertyDialogView
    {
        void Reset();
        void Show(IWin32Window owner);
        event EventHandler<LoadEventArgs> LoadItems;
        event EventHandler<PropertyChangedEventArgs> PropertyValueChanged;
        event EventHandler UpdateClicked;
        event EventHandler SetDefaultValuesClicked;
        event EventHandler<PropertyChangedEventArgs> DescriptionUpdate;
        event EventHandler<SearchEventArgs> SearchTextChanged;

        string SelectedCategory { get; set; }
        IEnumerable<PropertyElementRow> AllElements { get; }
        /// <summary>
        /// The layout can be rebuilt for one accordion page or for the whole list of categories.
        /// </summary>
        void UpdateTableLayout(BRARERIX.Ui.AccordionPage page);
        void UpdateLayout(List<PropertyCategory> Categories);
        void BeginUpdate();
        void EndUpdate();
        void BeginPageUpdate();
        void EndPageUpdate();
        void RemoveCategory(string name);
        /// <summary>
        /// Each Add member takes separate available and visible flags, so whether a control is
        /// available is passed apart from whether it is visible.
        /// </summary>
        void AddAbsValueCtrl(string category, string page, string name, ImageSource.AbsoluteValueInterface itf, bool available, bool visible);
        void AddRangeCtrl(string category, string page, string name, ImageSource.RangeInterface itf, bool available, bool visible);
        void AddSwitchCtrl(string category, string page, string name, ImageSource.SwitchInterface itf, bool available, bool visible);
        void AddMapStringCtrl(string category, string page, string name, ImageSource.ListValueInterface itf, bool available, bool visible);
        void AddButtonCtrl(string category, string page, string name, ImageSource.ButtonInterface itf, bool available, bool visible);
    }
}
