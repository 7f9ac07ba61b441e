using System;
using ImageSource;

namespace BRARERIX.Ui.Controls
{
    /// <summary>
    /// A user change of one property interface in a property dialog, or (for DescriptionUpdate)
    /// the interface whose description is wanted.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Value is an int for a range, a double for an absolute value, a bool for a switch, a
        /// string for a list and null for a button push.
        /// </summary>
        public PropertyChangedEventArgs(PropertyInterface itf, object value)
        {
            Interface = itf;
            Value = value;
        }

        public PropertyInterface Interface { get; private set; }
        public object Value { get; private set; }

        /// <summary>
        /// Set by the DescriptionUpdate handler; stays null when descriptions are off.
        /// </summary>
        public string Description { get; set; }
    }
}
