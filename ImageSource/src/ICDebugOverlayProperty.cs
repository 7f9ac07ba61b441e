/*
 * Builds the debug-overlay property in the Application category: one Value element with one switch
 * interface that starts off. The switch is created after the element because its constructor reads
 * the element's property.
 */
using System.Collections.Generic;

namespace ImageSource
{
    public class ICDebugOverlayProperty : ICFilterProperty
    {
        public ICDebugOverlayProperty(ICImageSource source)
            : base(source, PropertyID.DebugOverlay, "Application")
        {

            var interfaces = new List<PropertyInterface>();
            var value = new ICPropertyElement(this, PropertyElementID.Value, interfaces,
                ICPropertyFactory.ElementGuid(PropertyElementID.Value));
            interfaces.Add(new CustomSwitchInterface(value, false));

            Elements = new List<ICPropertyElement>() { value };
        }

    }
}
