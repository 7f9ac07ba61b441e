/*
 * Builds a virtual property with a single Value element, which in turn holds a single string-list
 * interface bound to source.IC. The list comes from InputChannels, the value from InputChannel,
 * and a write sets InputChannel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    /// <summary>
    /// Virtual property listing the input channels of the device; its Value element selects one.
    /// </summary>
    public class ICInputChannelProperty : ICProperty
    {
        public ICInputChannelProperty(ICImageSource source)
            : base(source, PropertyID.InputChannel, Guid.Parse("{c7422c4f-389a-459c-870b-8d2b232c59b6}"), "Virtual")
        {
            // The interface list is filled only after Elements is set, because the interface takes
            // the element, Elements.First(), as its owner.
            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>()
            {
                new ICPropertyElement(this, PropertyElementID.Value, interfaces, Guid.Parse("{e5027a0b-7714-4f78-9579-a2b9efbedf3b}"))
            };
            interfaces.Add(new ICDeviceStringListInterface(Elements.First() as ICPropertyElement, Guid.Parse("{1a88625a-2d8c-432b-b4da-83a442f36e18}"),
                () => source.IC.InputChannels, () => source.IC.InputChannel, channel => source.IC.InputChannel = channel));
        }
    }
}
