using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BRARERIX.Ui;
using BRARERIX.Ui.Controls;
using ImageSource;
using PropertyDialogDesign;

namespace ICCapture.Net
{
    /// <summary>
    /// Shows chosen device properties as ribbon buttons instead of a dialog: one drop-down
    /// button per category that holds any of the chosen properties, or one per chosen property
    /// that has a custom group (its value is the button's name and image key). A button's page
    /// shows only the chosen elements. The buttons are made by
    /// MainViewController.AddGenericPropertyButton, which places them in the Device tab's
    /// Properties group; for another tab the button is made again in that tab and group.
    /// </summary>
    internal class GenericPropertyMenuView : PropertyDialogView
    {
        private readonly MainViewController _controller;
        private readonly string _tab;
        private readonly string _ribbonGroup;
        private readonly PropertyID[] _propertyIDs;
        private readonly PropertyElementID[] _elementIDs;
        private readonly Dictionary<PropertyID, string> _customGroups;

        public GenericPropertyMenuView(VideoCaptureDevice device, MainViewController controller, string tab, string ribbonGroup,
            PropertyID[] propertyIDs, PropertyElementID[] elementIDs, Dictionary<PropertyID, string> customGroups)
        {
            _controller = controller;
            _tab = tab;
            _ribbonGroup = ribbonGroup;
            _propertyIDs = propertyIDs;
            _elementIDs = elementIDs;
            _customGroups = customGroups;
        }

        public PropertyDialogController Controller { get; set; }

        public event EventHandler<LoadEventArgs> LoadItems;
        public event EventHandler<BRARERIX.Ui.Controls.PropertyChangedEventArgs> PropertyValueChanged;
        public event EventHandler UpdateClicked;
        public event EventHandler SetDefaultValuesClicked;
        public event EventHandler<BRARERIX.Ui.Controls.PropertyChangedEventArgs> DescriptionUpdate;
        public event EventHandler<SearchEventArgs> SearchTextChanged;

        public string SelectedCategory { get; set; }

        /// <summary>
        /// The rows live on the buttons' pages, not in this view.
        /// </summary>
        public IEnumerable<PropertyElementRow> AllElements
        {
            get { return Enumerable.Empty<PropertyElementRow>(); }
        }

        /// <summary>
        /// Has the controller load the properties again, which rebuilds the buttons.
        /// </summary>
        public void Reset()
        {
            if (LoadItems != null)
                LoadItems(this, new LoadEventArgs());
        }

        /// <summary>
        /// The buttons are in the ribbon already; there is no window to show.
        /// </summary>
        public void Show(IWin32Window owner)
        {
        }

        public void UpdateLayout(List<PropertyCategory> Categories)
        {
            foreach (var category in Categories)
            {
                var ids = category.Properties.Select(p => p.ID).Where(id => _propertyIDs.Contains(id)).ToArray();
                if (ids.Length == 0)
                    continue;

                var ignore = category.Properties.SelectMany(p => p.Elements).Select(e => e.ID)
                    .Where(id => !_elementIDs.Contains(id)).Distinct().ToList();

                if (_customGroups == null)
                {
                    MoveToTab(_controller.AddGenericPropertyButton(category.Name, ignore, ids), category.Name, category.Properties, ignore);
                }
                else
                {
                    foreach (var id in ids.Where(id => _customGroups.ContainsKey(id)))
                    {
                        MoveToTab(_controller.AddGenericPropertyButton(_customGroups[id], ignore, id), _customGroups[id], category.Properties, ignore);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the Device tab button by one with the same text, image and page in this
        /// view's tab and group.
        /// </summary>
        private void MoveToTab(MenuButton button, string name, List<Property> props, List<PropertyElementID> ignore)
        {
            if (button == null || _tab == MainViewController.MenuIDs.Tab_Device)
                return;
            var view = _controller.View;
            view.RemoveMenuItem(name);
            var moved = view.GetMenuControl<MenuPropertyPageButton>(_tab, _ribbonGroup, name);
            moved.Image = button.Image;
            moved.Update(view, props, ignore);
            moved.Text = button.Text;
        }

        // The buttons build their pages from the properties themselves (MenuPropertyPageButton.
        // Update), so the per-control and layout calls of the dialog have nothing to do here.
        public void UpdateTableLayout(AccordionPage page) { }
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void BeginPageUpdate() { }
        public void EndPageUpdate() { }
        public void RemoveCategory(string name) { }
        public void AddAbsValueCtrl(string category, string page, string name, AbsoluteValueInterface itf, bool available, bool visible) { }
        public void AddRangeCtrl(string category, string page, string name, RangeInterface itf, bool available, bool visible) { }
        public void AddSwitchCtrl(string category, string page, string name, SwitchInterface itf, bool available, bool visible) { }
        public void AddMapStringCtrl(string category, string page, string name, ListValueInterface itf, bool available, bool visible) { }
        public void AddButtonCtrl(string category, string page, string name, ButtonInterface itf, bool available, bool visible) { }
    }
}
