/*
 * Defines a property type whose elements keep their values in fields of their interfaces. There
 * are two kinds of interface: a string list, and a generic bounded value used for an integer
 * range, a floating-point absolute value and a boolean switch. Each interface is built after its
 * element, because its constructor reads the element's property to find the image source. Setters
 * raise the change request first and stop if it is cancelled; otherwise they store the value and
 * raise the changed notification. The Add methods each build one element with one interface and
 * return it, and the constructors build either a bare property or one with a single range element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ImageSource
{
    public class ICFilterProperty : ICProperty
    {


        /// <summary>
        /// A string choice whose current value, default and allowed list are all set at
        /// construction; the starting value is not checked against the list.
        /// </summary>
        public class GenericListInterface : ICPropertyInterface, ListValueInterface
        {
            private ICImageSource _source;
            private string _value;
            private string _default;
            private List<string> _values;

            public override void Update()
            {
                if (_source.DeviceValid)
                {
                }
            }

            /// <summary>
            /// Reset goes through the Value setter, so it raises the same events, and it does
            /// nothing when the value already equals the default.
            /// </summary>
            public override void Reset()
            {
                Value = Default;
            }

            public override bool Available
            {
                get { return true; } 
            }
            public override bool ReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// The allowed values are copied into a new List, so later changes to the caller's
            /// array do not reach this interface.
            /// </summary>
            public GenericListInterface(ICPropertyElement element, Guid guid, string value, string _defaultVal, params string[] values)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                _values = values.ToList();
                _default = _defaultVal;
                _value = value;
                Guid = guid;

                _source = (element.Property as ICProperty).Source as ICImageSource;
                Update();

            }

            public string Value
            {
                get { return _value; }
                set
                {
                    // Assigning the current value returns with no events. A value outside the list
                    // still raises the change request, but it is then neither stored nor followed
                    // by a changed notification.
                    if (_value == value)
                        return;

                    if (OnPropertyChange().Cancel)
                        return;

                    if (_values.Contains(value))
                    {
                        _value = value;
                        OnPropertyChanged();
                        return;
                    }
                }
            }

            public string Default
            {
                get { return _default; }
            }

            public IEnumerable<string> Values
            {
                // Callers get a copy, so they cannot change the allowed list.
                get { return _values.ToList(); }
            }
        }

        /// <summary>
        /// A value of T with a minimum, maximum and default. It starts at the default and is
        /// clamped only when T is Int32 or double.
        /// </summary>
        public class ICGenericCustomIntf<T> : ICPropertyInterface where T : struct
        {
            private ICImageSource _source;
            private T _min;
            private T _max;
            private T _default;
            protected T _value;
            private ICVCDPropertyInterface.AvailabilityConstraintDelegate _AvailabilityConstraint;

            public override bool ReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// The interface kind comes from T: double gives AbsoluteValue, Int32 gives Range, and
            /// any other struct, such as Boolean, gives Switch. The Guid is then derived from that
            /// ID.
            /// </summary>
            public ICGenericCustomIntf(ICPropertyElement element, T min, T max, T defaultVal)
                : base(element, typeof(T) == typeof(double) ? PropertyInterfaceID.AbsoluteValue
                    : typeof(T) == typeof(Int32) ? PropertyInterfaceID.Range
                    : PropertyInterfaceID.Switch)
            {
                Guid = ICPropertyFactory.InterfaceGuid(ID);
                _source = (element.Property as ICProperty).Source as ICImageSource;
                _min = min;
                _max = max;
                _default = defaultVal;
                _value = _default;
                Update();
            }

            /// <summary>
            /// Looks up a constraint in the factory table under the concatenated property, element
            /// and interface ID strings. A constraint that is found is cached; if none is found the
            /// field stays null and the lookup runs again on the next read.
            /// </summary>
            private ICVCDPropertyInterface.AvailabilityConstraintDelegate AvailabilityConstraint
            {
                get
                {
                    if (_AvailabilityConstraint == null)
                    {
                        string key = Element.Property.ID.ToString() + Element.ID.ToString() + ID.ToString();
                        if (ICPropertyFactory.AvailabilityConstraints.ContainsKey(key))
                            _AvailabilityConstraint = ICPropertyFactory.AvailabilityConstraints[key];
                    }
                    return _AvailabilityConstraint;
                }
            }

            public override bool Available
            {
                get
                {
                    // With no constraint the interface is always available; otherwise the
                    // constraint decides, given the source, property, element and this interface.
                    return AvailabilityConstraint == null
                        || AvailabilityConstraint((Element.Property as ICProperty).Source, Element.Property, Element, this);
                }
            }

            private double doubleFromString(string val)
            {
                // Commas are turned into dots so that values printed under a comma-decimal culture
                // still parse; for example "2,5" becomes 2.5.
                return double.Parse(val.Replace(",", "."), CultureInfo.InvariantCulture.NumberFormat);
            }

            private Int32 intFromString(string val)
            {
                return Int32.Parse(val);
            }

            public T Value
            {
                get { return _value; }
                set
                {
                    // The change request comes first, so a cancel leaves the value as it was.
                    // There is no equality check here, so assigning the current value still raises
                    // both events.
                    if (OnPropertyChange().Cancel)
                        return;

                    // Integer and double values are clamped by comparing their parsed string
                    // forms. For example, with Minimum 0 and Maximum 100, setting 150 stores 100
                    // and setting -5 stores 0. Other types, such as Boolean, are stored as given.
                    if (value is Int32)
                    {
                        Int32 val = intFromString(value.ToString());
                        Int32 min = intFromString(Minimum.ToString());
                        Int32 max = intFromString(Maximum.ToString());
                        if (val > max)
                            _value = Maximum;
                        else if (val < min)
                            _value = Minimum;
                        else
                            _value = value;
                    }
                    else if (value is double)
                    {
                        double val = doubleFromString(value.ToString());
                        double min = doubleFromString(Minimum.ToString());
                        double max = doubleFromString(Maximum.ToString());
                        if (val > max)
                            _value = Maximum;
                        else if (val < min)
                            _value = Minimum;
                        else
                            _value = value;
                    }
                    else
                    {
                        _value = value;
                    }

                    OnPropertyChanged();
                }
            }

            public T Default
            {
                get { return _default; }
            }

            public T Minimum
            {
                get { return _min; }
            }

            public T Maximum
            {
                get { return _max; }
            }

            public string Unit
            {
                get { return string.Empty; }
            }

            public AbsoluteValueDimFunction DimFunction
            {
                get { return AbsoluteValueDimFunction.Linear; }
            }

            public override void Update()
            {
            }

            /// <summary>
            /// Reset goes through Value, so it is subject to the change request and to clamping.
            /// </summary>
            public override void Reset()
            {
                Value = Default;
            }
        }

        /// <summary>
        /// An integer range interface; the base Value setter clamps to the min and max passed here.
        /// </summary>
        public class CustomRangeInterface : ICGenericCustomIntf<Int32>, RangeInterface
        {
            public CustomRangeInterface(ICPropertyElement element, Int32 min, Int32 max, Int32 defaultVal)
                : base(element, min, max, defaultVal)
            {
            }

        }

        public class CustomAbsInterface : ICGenericCustomIntf<double>, AbsoluteValueInterface
        {
            public CustomAbsInterface(ICPropertyElement element, double min, double max, double defaultVal)
                : base(element, min, max, defaultVal)
            {
                
            }
        }

        /// <summary>
        /// The default is passed as the minimum, the maximum and the default. The base setter does
        /// not use bounds for Boolean, so these have no effect.
        /// </summary>
        public class CustomSwitchInterface : ICGenericCustomIntf<Boolean>, SwitchInterface
        {
            public CustomSwitchInterface(ICPropertyElement element, Boolean defaultVal)
                : base(element, defaultVal, defaultVal, defaultVal)
            {

            }

            public bool Switch
            {
                
                get
                {
                    return Value;
                }
                set 
                {
                    // Switch writes _value directly instead of going through Value. The change
                    // request is raised before the equality test, so even setting the current
                    // state asks listeners, though no changed notification follows.
                    if (OnPropertyChange().Cancel)
                        return;
                    if (value == _value)
                        return;
                    _value = value;

                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Leaves Elements unset, and the caller assigns it, as the debug overlay property does.
        /// </summary>
        public ICFilterProperty(ICImageSource source,  PropertyID itemID, string category)
            : base(source, itemID, ICPropertyFactory.PropertyGuid(itemID), category)
        {

         }

        /// <summary>
        /// Builds a single Value element with an integer range interface. The interface is added
        /// after the element exists because the interface's constructor needs the element.
        /// </summary>
        public ICFilterProperty(ICImageSource source,
            PropertyID itemID,
            Int32 min, Int32 max, Int32 defaultVal, string category)
            : base(source, itemID, ICPropertyFactory.PropertyGuid(itemID), category)
        {
            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>()
                { new ICPropertyElement(this, PropertyElementID.Value,
                    interfaces, ICPropertyFactory.ElementGuid(PropertyElementID.Value))
                };
            interfaces.Add( new CustomRangeInterface(Elements.First() as ICPropertyElement, min, max, defaultVal)) ;

        }

        /// <summary>
        /// Creates an element with one double interface clamped to min and max. The element is
        /// returned without being added to Elements.
        /// </summary>
        public ICPropertyElement AddAbsElem(PropertyElementID id, double min, double max, double _default)
        {
            var interfaces = new List<PropertyInterface>();

            var elem = new ICPropertyElement(this, id, interfaces, ICPropertyFactory.ElementGuid(id));
            interfaces.Add(new CustomAbsInterface(elem, min, max, _default));

            return elem;
        }

        /// <summary>
        /// Works like AddAbsElem, but with an integer range interface.
        /// </summary>
        public ICPropertyElement AddRangeElem(PropertyElementID id, Int32 min, Int32 max, Int32 _default)
        {
            var interfaces = new List<PropertyInterface>();

            var elem = new ICPropertyElement(this, id, interfaces, ICPropertyFactory.ElementGuid(id));
            interfaces.Add(new CustomRangeInterface(elem, min, max, _default));

            return elem;

        }

        /// <summary>
        /// The list interface takes the element Guid as its own Guid, whereas the generic
        /// interfaces derive theirs from the interface ID.
        /// </summary>
        public ICPropertyElement AddListElem(PropertyElementID id, string value, string _default, params string[] values)
        {
            var interfaces = new List<PropertyInterface>();

            var elem = new ICPropertyElement(this, id, interfaces, ICPropertyFactory.ElementGuid(id));
            interfaces.Add(new GenericListInterface(elem, ICPropertyFactory.ElementGuid(id), value, _default, values));

            return elem;
        }

        /// <summary>
        /// Creates an element with a switch interface that starts at the given state; as with the
        /// other Add methods, Elements is not changed.
        /// </summary>
        public ICPropertyElement AddSwitchProperty(PropertyElementID id, bool _default)
        {
            var interfaces = new List<PropertyInterface>();

            var elem = new ICPropertyElement(this, id, interfaces, ICPropertyFactory.ElementGuid(id));
            interfaces.Add(new CustomSwitchInterface(elem, _default));

            return elem;
        }
    }
}
