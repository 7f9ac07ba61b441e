/*
 * Builds a virtual property with a single Value element, which in turn holds a single string-list
 * interface bound to source.IC. The list comes from VideoNorms, the value from VideoNorm, and a
 * write sets VideoNorm.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    /// <summary>
    /// Virtual property listing the analogue video norms of the device; its Value element
    /// selects one.
    /// </summary>
    public class ICVideonormProperty : ICProperty
    {
        public ICVideonormProperty(ICImageSource source)
            : base(source, PropertyID.VideoNorm, Guid.Parse("{ddd738ea-4495-4bd6-9851-72a749b4964c}"), "Virtual")
        {
            // The interface list is filled only after Elements is set, because the interface takes
            // the element, Elements.First(), as its owner.
            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>()
            {
                new ICPropertyElement(this, PropertyElementID.Value, interfaces, Guid.Parse("{645d17cc-259a-4531-8658-ede7b836efa6}"))
            };
            interfaces.Add(new ICDeviceStringListInterface(Elements.First() as ICPropertyElement, Guid.Parse("{f54b8114-fb92-420e-94fe-35bc5c49d45f}"),
                () => source.IC.VideoNorms, () => source.IC.VideoNorm, norm => source.IC.VideoNorm = norm));
        }
    }
}
