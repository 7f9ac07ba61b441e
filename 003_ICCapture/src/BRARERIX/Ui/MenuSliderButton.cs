using System;
using System.Windows.Forms;
using ImageSource;

namespace BRARERIX.Ui
{
    /// <summary>
    /// A ribbon item with a slider for the value of a RangeInterface; moving the slider writes
    /// the value.
    /// </summary>
    public class MenuSliderButton : MenuCaptionItem
    {
        private RangeInterface _interface;
        private bool _updating;

        public MenuSliderButton()
            : base(new TrackBar { Width = 150, AutoSize = false, Height = 28, TickStyle = TickStyle.None })
        {
            Slider.ValueChanged += (s, e) =>
            {
                if (!_updating && _interface != null)
                {
                    _interface.Value = Slider.Value;
                    ValueText = _interface.Value.ToString();
                }
            };
        }

        private TrackBar Slider { get { return (TrackBar)Editor; } }

        public RangeInterface Interface
        {
            get { return _interface; }
            set
            {
                _interface = value;
                UpdateValue();
            }
        }

        /// <summary>
        /// Shows the interface's range, value and availability without writing it.
        /// </summary>
        public void UpdateValue()
        {
            if (_interface == null)
                return;
            _updating = true;
            Slider.Minimum = _interface.Minimum;
            Slider.Maximum = Math.Max(_interface.Minimum, _interface.Maximum);
            Slider.Value = Math.Min(Slider.Maximum, Math.Max(Slider.Minimum, _interface.Value));
            Enabled = _interface.Available && !_interface.ReadOnly;
            ValueText = _interface.Value.ToString();
            _updating = false;
        }
    }
}
