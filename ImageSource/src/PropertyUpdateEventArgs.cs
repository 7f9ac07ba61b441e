using System;

namespace ImageSource
{
    /// <summary>
    /// Names the property interface that is about to change, is changing, has changed or has
    /// become invalid. Handlers of the before-change event set Cancel to veto the change.
    /// </summary>
    public class PropertyUpdateEventArgs : EventArgs
    {
        public PropertyUpdateEventArgs(PropertyID propertyID, PropertyElementID elementID, PropertyInterfaceID interfaceID, object value)
        {
            PropertyID = propertyID;
            ElementID = elementID;
            InterfaceID = interfaceID;
            Value = value;
        }

        public PropertyID PropertyID { get; private set; }
        public PropertyElementID ElementID { get; private set; }
        public PropertyInterfaceID InterfaceID { get; private set; }
        /// <summary>
        /// The new value, or null when the event carries none.
        /// </summary>
        public object Value { get; private set; }
        public bool Cancel { get; set; }
    }
}
