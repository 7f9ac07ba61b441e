using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    /// <summary>
    /// A list of names the device offers, such as its video norms, read from and written to the
    /// device through the given delegates. The default is the entry selected when the device
    /// was opened.
    /// </summary>
    class ICDeviceStringListInterface : ICPropertyInterface, ListValueInterface
    {
        private Func<IEnumerable<string>> _values;
        private Func<string> _getValue;
        private Action<string> _setValue;
        private string _default;

        public ICDeviceStringListInterface(ICPropertyElement element, Guid guid, Func<IEnumerable<string>> values, Func<string> getValue, Action<string> setValue)
            : base(element, PropertyInterfaceID.MapStrings)
        {
            Guid = guid;
            _values = values;
            _getValue = getValue;
            _setValue = setValue;
            _default = getValue();
        }

        public override bool Available { get { return Values.Any(); } }
        public override bool ReadOnly { get { return false; } }

        /// <summary>
        /// Setting a name the device does not offer throws.
        /// </summary>
        public string Value
        {
            get { return _getValue(); }
            set
            {
                if (value == Value)
                    return;
                if (OnPropertyChange(value).Cancel)
                    return;

                _setValue(value);
                OnPropertyChanged();
            }
        }

        public string Default { get { return _default; } }

        public IEnumerable<string> Values { get { return _values().ToList(); } }

        public override void Update()
        {
        }

        public override void Reset()
        {
            Value = Default;
        }
    }
}
