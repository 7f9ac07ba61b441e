/*
 * Builds an editor row for a property interface, picking the control by the interface's type, and
 * turns user edits into ValueChanged events with a typed value. UpdateValue writes the interface's
 * state into the controls with _updating set, so its call at the end of the constructor and later
 * refreshes by the owner are not echoed back as user changes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ImageSource;

namespace BRARERIX.Ui.Controls
{
    /// <summary>
    /// One row of a property page: the element's name and an editor for one of its interfaces
    /// (a slider with a number field for a range, a number field for an absolute value, a check box for a switch, a drop-down list
    /// for a list, a button for a push). A user change raises ValueChanged; the row does not write
    /// to the interface itself.
    /// </summary>
    public class PropertyElementRow : UserControl
    {
        /// <summary>
        /// Stays null for an interface of no handled kind; the row then shows only its label.
        /// </summary>
        private readonly Control _editor;
        private readonly TrackBar _slider;
        /// <summary>
        /// Set while UpdateValue changes the controls, whose change events would otherwise look
        /// like user edits.
        /// </summary>
        private bool _updating;

        public PropertyElementRow(string category, string page, string name, PropertyInterface itf)
        {
            Category = category;
            Page = page;
            Text = name;
            Interface = itf;
            Height = 28;

            var list = itf as ListValueInterface;
            var range = itf as RangeInterface;
            var abs = itf as AbsoluteValueInterface;
            if (itf is ButtonInterface)
            {
                var button = new Button { Text = name };
                button.Click += (s, e) => OnValueChanged(null);
                _editor = button;
            }
            else if (itf is SwitchInterface)
            {
                var check = new CheckBox();
                check.CheckedChanged += (s, e) => OnValueChanged(check.Checked);
                _editor = check;
            }
            else if (list != null)
            {
                var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.AddRange(list.Values.Cast<object>().ToArray());
                combo.SelectedIndexChanged += (s, e) =>
                {
                    var item = combo.SelectedItem;
                    OnValueChanged(item == null ? null : item.ToString());
                };
                _editor = combo;
            }
            else if (range != null)
            {
                var number = new NumericUpDown { Minimum = range.Minimum, Maximum = range.Maximum, Width = 70 };
                _slider = new TrackBar { Minimum = range.Minimum, Maximum = range.Maximum, TickStyle = TickStyle.None, AutoSize = false, Height = 26, Dock = DockStyle.Fill };
                // Slider and number field feed each other. Both raise ValueChanged only on a real
                // change, so a slider move sets the number, the number sets the slider to the same
                // value, and the event fires once, as an int.
                _slider.ValueChanged += (s, e) => number.Value = _slider.Value;
                number.ValueChanged += (s, e) =>
                {
                    _slider.Value = (int)number.Value;
                    OnValueChanged((int)number.Value);
                };
                _editor = number;
            }
            else if (abs != null)
            {
                // Increment is a hundredth of the span, at least 0.001: 0..10 steps by 0.1, and
                // 0..0.05 steps by 0.001.
                var number = new NumericUpDown
                {
                    Minimum = (decimal)abs.Minimum,
                    Maximum = (decimal)abs.Maximum,
                    DecimalPlaces = 3,
                    Increment = (decimal)Math.Max(0.001, (abs.Maximum - abs.Minimum) / 100)
                };
                number.ValueChanged += (s, e) => OnValueChanged((double)number.Value);
                _editor = number;
            }

            var label = new Label { Text = name, Dock = DockStyle.Left, Width = 140, TextAlign = ContentAlignment.MiddleLeft };
            if (_editor != null)
            {
                if (_slider != null)
                    Controls.Add(_slider);
                // With a slider, the number field sits at the right edge and the slider fills the
                // space up to the label.
                _editor.Dock = _slider != null ? DockStyle.Right : DockStyle.Fill;
                Controls.Add(_editor);
            }
            // Added last because WinForms docks controls in reverse order of the collection, so
            // the label claims the left edge before any filling control takes the rest.
            Controls.Add(label);
            UpdateValue();
        }

        public string Category { get; private set; }
        public string Page { get; private set; }
        public PropertyInterface Interface { get; private set; }

        public event EventHandler<PropertyChangedEventArgs> ValueChanged;

        /// <summary>
        /// Shows the interface's current value and availability without raising ValueChanged.
        /// </summary>
        public void UpdateValue()
        {
            _updating = true;
            try
            {
                // An unavailable or read-only interface disables the whole row.
                Enabled = Interface.Available && !Interface.ReadOnly;
                var check = _editor as CheckBox;
                var combo = _editor as ComboBox;
                var number = _editor as NumericUpDown;
                if (check != null)
                    check.Checked = ((SwitchInterface)Interface).Switch;
                else if (combo != null)
                    combo.SelectedItem = ((ListValueInterface)Interface).Value;
                else if (number != null)
                {
                    var range = Interface as RangeInterface;
                    decimal value = range != null ? range.Value : (decimal)((AbsoluteValueInterface)Interface).Value;
                    // Clamped because NumericUpDown throws on values outside its range: with
                    // 0..100, a value of 120 shows as 100.
                    number.Value = Math.Min(number.Maximum, Math.Max(number.Minimum, value));
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void OnValueChanged(object value)
        {
            // A button push arrives here with null, which the event passes on as the value.
            if (!_updating && ValueChanged != null)
                ValueChanged(this, new PropertyChangedEventArgs(Interface, value));
        }
    }
}
