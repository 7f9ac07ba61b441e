using System;
using System.Windows.Forms;
using ImageSource;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item with a slider for the value of an AbsoluetValueInterface. The slider has
    /// Steps positions between Minimum and Maximum, spread logarithmically when the range spans
    /// more than two decades of positive values (e.g. exposure times), else evenly.
    /// </summary>
    public class MenuAbsoluteSliderButton : MenuCaptionItem
    {
        private const int Steps = 1000;
        private AbsoluetValueInterface _interface;
        private bool _updating;

        public MenuAbsoluteSliderButton()
            : base(new TrackBar { Width = 150, AutoSize = false, Height = 28, TickStyle = TickStyle.None, Maximum = Steps })
        {
            Slider.ValueChanged += (s, e) =>
            {
                if (!_updating && _interface != null)
                {
                    _interface.Value = ToValue(Slider.Value);
                    ValueText = FormatValue();
                }
            };
        }

        private TrackBar Slider { get { return (TrackBar)Editor; } }

        public AbsoluetValueInterface Interface
        {
            get { return _interface; }
            set
            {
                _interface = value;
                UpdateValue();
            }
        }

        /// <summary>
        /// Shows the interface's value and availability without writing it.
        /// </summary>
        public void UpdateValue()
        {
            if (_interface == null)
                return;
            _updating = true;
            Slider.Value = Math.Min(Steps, Math.Max(0, ToPosition(_interface.Value)));
            Enabled = _interface.Available && !_interface.ReadOnly;
            ValueText = FormatValue();
            _updating = false;
        }

        private bool Logarithmic
        {
            get { return _interface.Minimum > 0 && _interface.Maximum / _interface.Minimum > 100; }
        }

        private double ToValue(int position)
        {
            double t = position / (double)Steps;
            if (Logarithmic)
                return _interface.Minimum * Math.Pow(_interface.Maximum / _interface.Minimum, t);
            return _interface.Minimum + t * (_interface.Maximum - _interface.Minimum);
        }

        private int ToPosition(double value)
        {
            double t;
            if (Logarithmic)
                t = Math.Log(Math.Max(value, _interface.Minimum) / _interface.Minimum) / Math.Log(_interface.Maximum / _interface.Minimum);
            else
                t = _interface.Maximum > _interface.Minimum ? (value - _interface.Minimum) / (_interface.Maximum - _interface.Minimum) : 0;
            return (int)Math.Round(t * Steps);
        }

        private string FormatValue()
        {
            return _interface.Value.ToString("G4") + (string.IsNullOrEmpty(_interface.Unit) ? string.Empty : " " + _interface.Unit);
        }
    }
}
