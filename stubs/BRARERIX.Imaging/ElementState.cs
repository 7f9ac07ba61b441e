// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The current values of one element of a simulated camera. When an element has both a Range
    /// and an AbsoluteValue interface they show one value: the range maps linearly onto the
    /// absolute range. Callers lock the camera's Sync object.
    /// </summary>
    internal sealed class ElementState
    {
        readonly InterfaceDescription _range;
        readonly InterfaceDescription _abs;
        readonly InterfaceDescription _switch;
        readonly InterfaceDescription _map;
        // In absolute units when there is an AbsoluteValue interface, else in range units.
        double _number;

        public ElementState(ElementDescription element)
        {
            Element = element;
            _range = element.Find(InterfaceKind.Range);
            _abs = element.Find(InterfaceKind.AbsoluteValue);
            _switch = element.Find(InterfaceKind.Switch);
            _map = element.Find(InterfaceKind.MapStrings);
            Reset();
        }

        public ElementDescription Element { get; private set; }

        public bool Switch { get; set; }

        public int Index { get; set; }

        public bool HasNumber
        {
            get { return _range != null || _abs != null; }
        }

        /// <summary>Back to the described defaults.</summary>
        public void Reset()
        {
            ResetNumber();
            Switch = _switch != null && _switch.Default != 0;
            Index = _map != null ? (int)_map.Default : 0;
        }

        public void ResetNumber()
        {
            if (_abs != null)
                _number = _abs.Default;
            else if (_range != null)
                _number = _range.Default;
        }

        public int RangeValue
        {
            get
            {
                if (_abs != null && _range != null)
                    return (int)Math.Round(_range.Min + (_number - _abs.Min) / Span(_abs) * (_range.Max - _range.Min));
                return (int)Math.Round(_number);
            }
            set
            {
                double v = Clamp(value, _range);
                if (_abs != null)
                    _number = _abs.Min + (v - _range.Min) / Span(_range) * (_abs.Max - _abs.Min);
                else
                    _number = v;
            }
        }

        public double AbsoluteValue
        {
            get { return _number; }
            set { _number = Clamp(value, _abs); }
        }

        /// <summary>
        /// How many times brighter (or stronger) the current value makes the picture than the
        /// default does: decibels for a "dB" unit, the plain ratio for positive values, else an
        /// exponential over the range (16 times at the top, 1/16 at the bottom).
        /// </summary>
        public double Factor
        {
            get
            {
                if (_abs != null && string.Equals(_abs.Unit, "dB", StringComparison.OrdinalIgnoreCase))
                    return Math.Pow(10, (_number - _abs.Default) / 20);
                var d = _abs ?? _range;
                if (d == null)
                    return 1;
                if (d.Default > 0 && _number > 0)
                    return _number / d.Default;
                return Math.Pow(2, 4 * (_number - d.Default) / Span(d));
            }
        }

        static double Clamp(double v, InterfaceDescription d)
        {
            return Math.Max(d.Min, Math.Min(d.Max, v));
        }

        static double Span(InterfaceDescription d)
        {
            return d.Max > d.Min ? d.Max - d.Min : 1;
        }
    }
}
