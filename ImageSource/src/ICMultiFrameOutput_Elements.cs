/*
 * Adds two extra elements, Auto and Stacking, to a multi-frame-output property, and gives each one
 * an in-memory switch interface. Each switch is available only while the property's existing Value
 * switch is on. Init creates each element around an empty interface list and fills the list
 * afterwards, so the element and its interface can refer to each other. Setting either switch
 * raises the before-change hook, which can cancel, and then PropertyChanged; the value is only
 * cached and nothing is written to the device. The property passed to Init must be an ICProperty
 * that already holds a Value element with a Switch interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    public static class ICMultiFrameOutput_Elements
    {
        private static Guid ICMultiFrameOutputAutoElement = Guid.Parse("{ec1b57e6-2592-4a35-85d8-f6932b4eac6f}");
        private static Guid ICMultiFrameOutputStackingElement = Guid.Parse("{eaa69b63-1876-4408-80d9-e69407a9df07}");

        private static Guid ICMultiFrameOutputAutoInterface = Guid.Parse("{2bdba8e8-b58a-48d1-b25f-106b2d9b0bf9}");
        private static Guid ICMultiFrameOutputStackingInterface = Guid.Parse("{4416774f-343a-4024-9929-7fb30a5e0ea7}");

        public static void Init(Property multiFrameOutputProperty)
        {
            var autoInterfaces = new List<PropertyInterface>();
            // The element keeps this same list object, so the interface added to it below appears
            // in the element's Interfaces.
            var autoEle = new ICPropertyElement(multiFrameOutputProperty, PropertyElementID.Auto, autoInterfaces, ICMultiFrameOutputAutoElement);

            var stackingInterfaces = new List<PropertyInterface>();
            var stackingEle = new ICPropertyElement(multiFrameOutputProperty, PropertyElementID.Stacking, stackingInterfaces, ICMultiFrameOutputStackingInterface);

            autoInterfaces.Add(new ICMultiFrameOutputAutoItf(multiFrameOutputProperty, autoEle, ICMultiFrameOutputAutoInterface) );
            stackingInterfaces.Add(new ICMultiFrameOutputStackingItf(multiFrameOutputProperty, stackingEle, ICMultiFrameOutputStackingInterface) );

            (multiFrameOutputProperty as ICProperty).AddElements(new List<PropertyElement> { autoEle, stackingEle });

        }

        /// <summary>
        /// Switch for the Auto element, whose constructor also renames the element to "Auto".
        /// _default is never assigned, so it stays false, and Reset sets the switch back to false
        /// through the Switch setter, raising the usual events.
        /// </summary>
        private class ICMultiFrameOutputAutoItf : ICPropertyInterface, SwitchInterface
        {
            private ICImageSource _source;
            private bool _value;
            private bool _default;

            /// <summary>
            /// Read live on every call from the property's Value switch, not cached.
            /// </summary>
            public override bool Available { get { return _multiFrameOutputModeSwitch.Switch; } }
            public override bool ReadOnly { get { return false; } }

            private SwitchInterface _multiFrameOutputModeSwitch;

            public ICMultiFrameOutputAutoItf(Property multiFrameOutputProperty, ICPropertyElement element, Guid guid) : base(element, PropertyInterfaceID.Switch)
            {
                Guid = guid;
                element.Name = "Auto";
                _source = (element.Property as ICProperty).Source as ICImageSource;
                // First throws InvalidOperationException if the property has no Value element or
                // that element has no Switch interface. Init must therefore run after the
                // property's device elements exist.
                _multiFrameOutputModeSwitch = multiFrameOutputProperty.Elements.First(e => e.ID == PropertyElementID.Value).Interfaces.First(i => i.ID == PropertyInterfaceID.Switch) as SwitchInterface;
                Update();
            }

            #region SwitchInterface

            public bool Switch
            {
                get
                {
                    return _value;
                }
                set
                {
                    // A cancel leaves _value unchanged and raises no PropertyChanged. There is no
                    // equality check, so setting the current value still raises the events.
                    if (OnPropertyChange().Cancel) { return; }

                    _value = value;
                    OnPropertyChanged();
                }
            }

            public bool Default { get { return _default; } }

            #endregion

            public override void Update()
            {
            }

            public override void Reset() { Switch = Default; }
        }
        /// <summary>
        /// Behaves like the Auto switch, for the Stacking element: a cached bool, availability tied
        /// to the Value switch, and no device write.
        /// </summary>
        private class ICMultiFrameOutputStackingItf : ICPropertyInterface, SwitchInterface
        {
            private ICImageSource _source;
            private bool _value;
            private bool _default;

            public override bool Available { get { return _multiFrameOutputModeSwitch.Switch; } }
            public override bool ReadOnly { get { return false; } }

            private SwitchInterface _multiFrameOutputModeSwitch;

            public ICMultiFrameOutputStackingItf(Property multiFrameOutputProperty, ICPropertyElement element, Guid guid) : base(element, PropertyInterfaceID.Switch)
            {
                Guid = guid;
                element.Name = "Stacking";
                _source = (element.Property as ICProperty).Source as ICImageSource;
                _multiFrameOutputModeSwitch = multiFrameOutputProperty.Elements.First(e => e.ID == PropertyElementID.Value).Interfaces.First(i => i.ID == PropertyInterfaceID.Switch) as SwitchInterface;
                Update();
            }

            #region SwitchInterface

            public bool Switch
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (OnPropertyChange().Cancel) { return; }

                    _value = value;
                    OnPropertyChanged();
                }
            }

            public bool Default { get { return _default; } }

            #endregion

            public override void Update()
            {
            }

            public override void Reset() { Switch = Default; }
        }
    }
}
