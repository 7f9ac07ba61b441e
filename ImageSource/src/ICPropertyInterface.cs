/*
 * Defines the interface objects through which a property element is read and changed. The abstract
 * base holds the element link, the ID and four events. Its OnPropertyChange helper runs a validity
 * check and the before-change event, so that setters can stop when Cancel is set.
 * ICVCDPropertyInterface adds a device-side VCD interface and an optional availability rule. The
 * range, absolute value, list and switch classes cache device values in Update and write through
 * in their setters; button and setter code raises PropertyChanged afterwards, and the button and
 * switch classes then start a timer that refreshes every other interface of the same property
 * after about 5.5 s.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BRARERIX.Imaging;
using Util;

namespace ImageSource
{
    public abstract class ICPropertyInterface : PropertyInterface
    {
        public abstract bool Available { get; }
        public abstract bool ReadOnly { get; }
        public abstract void Update();
        public abstract void Reset();
        public PropertyElement Element { get; private set; }
        public PropertyInterfaceID ID { get; private set; }
        public string Name { get; protected set; }
        public Guid Guid { get; protected set; }

        public event EventHandler<PropertyUpdateEventArgs> PropertyInvalid;
        public event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanging;
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;

        public ICPropertyInterface(PropertyElement element, PropertyInterfaceID id)
        {
            ID = id;
            Name = ID.ToString();    //UI名の設定。サブクラスのコンストラクタで何か書いたら変えられる
            Element = element;
        }

        /// <summary>
        /// 現在のプロパティの状態が無効ならイベントを発生させる
        /// </summary>
        protected void OnPropertyInvalid(PropertyUpdateEventArgs e)
        {
            // Changes to the VideoFormat and Framerate properties are never checked. For any other
            // property, the check runs only when PropertyInvalid has a subscriber and the source
            // flag tested below is true.
            if (Element.Property.ID == PropertyID.VideoFormat) {
                return;
            } else if (Element.Property.ID == PropertyID.Framerate) {
                return;
            }

            var source = (Element.Property as ICProperty).Source as ICImageSource;

            if (PropertyInvalid != null)
            {
                if (source.IsSony13MP) {
                    // Any failure while finding or parsing the format, such as a missing
                    // VideoFormat property or a non-numeric size, is swallowed, and the change is
                    // then allowed.
                    try {
                        // Parses the size out of the current format string. For "RGB32
                        // (2048x1536)", the second space-separated token loses its first and last
                        // characters, giving "2048x1536", which splits into width 2048 and height
                        // 1536. A width above 2000 raises PropertyInvalid and sets Cancel, so the
                        // caller drops the change.
                        var videoFormat = source.Properties.FirstOrDefault(p => p.ID == PropertyID.VideoFormat).Elements.First().Interfaces.First() as ListValueInterface;
                        var dim = videoFormat.Value.Split(' ');
                        if (dim.Length > 1) {
                            dim[1] = dim[1].Substring(1, dim[1].Length - 2);
                            dim = dim[1].Split('x');
                            if (dim.Length > 1) {
                                var videosize = new System.Drawing.Size(Convert.ToInt32(dim[0]), Convert.ToInt32(dim[1]));
                                if (videosize.Width > 2000) {
                                    PropertyInvalid(this, new PropertyUpdateEventArgs(this.Element.Property.ID, this.Element.ID, this.ID, null));
                                    e.Cancel = true;
                                }
                            }
                        }
                    } catch {
                    }
                }
            }
        }

        /// <summary>
        /// Setters call this before a write, passing the proposed value. The validity check runs
        /// first and may set Cancel. PropertyBeforeChange handlers still run afterwards on the same
        /// args, so they can also read or set Cancel. Callers must return without writing when
        /// Cancel is true.
        /// </summary>
        protected PropertyUpdateEventArgs OnPropertyChange(object value)
        {
            var arg = new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID, value);

            OnPropertyInvalid(arg);

            if (PropertyBeforeChange != null)
            {
                PropertyBeforeChange(this, arg);
            }

            return arg;
        }

        /// <summary>
        /// Same as the overload above but with a null value, for changes that carry no value, such
        /// as a button push.
        /// </summary>
        protected PropertyUpdateEventArgs OnPropertyChange()
        {
            var arg = new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID, null);

            OnPropertyInvalid(arg);

            if (PropertyBeforeChange != null)
            {
                PropertyBeforeChange(this, arg);
            }

            return arg;
        }

        protected void OnPropertyChanging()
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID, null));
            }
        }

        /// <summary>
        /// The args carry a null value, so handlers must read the new value from the interface
        /// itself.
        /// </summary>
        protected void OnPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyUpdateEventArgs(Element.Property.ID, Element.ID, ID, null));
            }
        }
    }

    /// <summary>
    /// Base for interfaces backed by a device VCD interface. An optional constraint from
    /// ICPropertyFactory can narrow Available beyond what the device reports.
    /// </summary>
    public abstract class ICVCDPropertyInterface : ICPropertyInterface
    {
        public delegate bool AvailabilityConstraintDelegate(ImageSource s, Property p, PropertyElement e, PropertyInterface i);
        private AvailabilityConstraintDelegate AvailabilityConstraint = null;

        public VCDPropertyInterface VCDInterface { get; private set; }

        public ICVCDPropertyInterface(PropertyElement element, PropertyInterfaceID id, VCDPropertyInterface vcdItf) : base(element, id)
        {
            // The key joins the three enum names with no separator. For example, property
            // VideoFormat, element Value and interface MapStrings give
            // "VideoFormatValueMapStrings".
            string constraintKey = element.Property.ID.ToString() + element.ID.ToString() + id.ToString();
            if (ICPropertyFactory.AvailabilityConstraints.ContainsKey(constraintKey))
            {
                AvailabilityConstraint = ICPropertyFactory.AvailabilityConstraints[constraintKey];
            }

            VCDInterface = vcdItf;
            // vcdItf must be non-null here because its GUID is read.
            this.Guid = vcdItf.InterfaceGUID;
        }

        public override bool Available
        {
            get
            {
                //プロパティがない場合も無効
                var availability = (VCDInterface != null && VCDInterface.Available);

                //availabilityがtrueじゃないと意味なし
                //availabilityがfalseなら無条件で無効
                if (AvailabilityConstraint != null)
                {
                    // && short-circuits, so the constraint delegate runs only when the device
                    // already reports the interface as available.
                    availability = availability && AvailabilityConstraint((this.Element.Property as ICProperty).Source, this.Element.Property, this.Element, this);
                }

                return availability;
            }
        }

        public override bool ReadOnly
        {
            // False when there is no VCD interface; otherwise the device flag decides.
            get { return VCDInterface != null && VCDInterface.ReadOnly; }
        }

        public override void Update()
        {
            // Refreshes the device-side state. Subclasses call this first and then copy the
            // refreshed values into their caches.
            if (VCDInterface != null) VCDInterface.Update();
        }

        /// <summary>
        /// Does nothing by default; subclasses that know a default override it.
        /// </summary>
        public override void Reset() { }
    }

    /// <summary>
    /// Integer range control. Value, Minimum, Maximum and Default return cached copies, so they
    /// reflect the device only as of the last Update or the last successful write.
    /// </summary>
    public class ICRangeInterface : ICVCDPropertyInterface, RangeInterface
    {
        private int _value, _min, _max, _default;


        public VCDRangeProperty VCDRangeInterface { get; private set; }

        public ICRangeInterface(PropertyElement element, PropertyInterfaceID id, VCDRangeProperty vcdRangeItf) : base(element, id, vcdRangeItf)
        {
            VCDRangeInterface = vcdRangeItf;
            Update();
        }


        public override void Update()
        {
            base.Update();

            // An exception stops the copy where it occurs. Earlier fields may then hold new values
            // while later ones keep their previous values, and nothing is reported.
            try
            {
                _value = VCDRangeInterface.Value;
                _min = VCDRangeInterface.RangeMin;
                _max = VCDRangeInterface.RangeMax;
                _default = VCDRangeInterface.Default;
            }
            catch { }
        }

        public override void Reset()
        {
            // Goes through the Value setter, so resetting to a value that is already cached does
            // nothing. Any other value raises the usual events.
            Value = this.Default;
        }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The comparison is against the cache, not the device. A value equal to the cached
                // one is neither written nor announced, even if the device has since changed.
                if (_value != value)
                {
                    if (OnPropertyChange(value).Cancel) { return; }

                    // The device write comes first, so a rejected value throws before the cache
                    // changes.
                    VCDRangeInterface.Value = value;
                    _value = value;

                    OnPropertyChanged();
                }
            }
        }

        public int Minimum { get { return _min; } }

        public int Maximum { get { return _max; } }

        public int Default { get { return _default; } }
    }

    public class ICAbsoluteValueInterface : ICVCDPropertyInterface, AbsoluteValueInterface
    {
        private double _value, _min, _max, _default;

        public VCDAbsoluteValueProperty VCDAbsInterface { get; private set; }

        public ICAbsoluteValueInterface(PropertyElement element, PropertyInterfaceID id, VCDAbsoluteValueProperty vcdAbsValItf) : base(element, id, vcdAbsValItf)
        {
            VCDAbsInterface = vcdAbsValItf;
            Update();
        }


        public override void Update()
        {
            base.Update();

            try
            {
                _value = VCDAbsInterface.Value;
                _min = VCDAbsInterface.RangeMin;
                _max = VCDAbsInterface.RangeMax;
                _default = VCDAbsInterface.Default;
            }
            catch { }
        }

        public override void Reset()
        {
            Value = this.Default;
        }

        public string Unit { get { return VCDAbsInterface.DimType; } }

        public AbsoluteValueDimFunction DimFunction
        {
            get
            {
                // Only linear and log are recognised; any other device value maps to Other.
                switch (VCDAbsInterface.DimFunction)
                {
                    case AbsDimFunction.DIMF_LINEAR:    return AbsoluteValueDimFunction.Linear;
                    case AbsDimFunction.DIMF_LOG:       return AbsoluteValueDimFunction.Log;
                    default:                            return AbsoluteValueDimFunction.Other;
                }
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Device errors are logged and not rethrown. Because the cache is assigned before
                // the device write, a failed write leaves the clamped value in the cache.
                try
                {
                    // The equality test uses the unclamped value. Setting 12 while 10 is cached in
                    // a 0 to 10 range therefore still writes 10 and raises PropertyChanged.
                    if (_value != value)
                    {
                        if (OnPropertyChange(value).Cancel) { return; }

                        // The device and the cache receive the value clamped to its current range.
                        // For example, with a range of 0 to 10, setting 12 writes and caches 10.
                        _value = Math.Min(VCDAbsInterface.RangeMax, Math.Max(VCDAbsInterface.RangeMin, value));
                        VCDAbsInterface.Value = _value;

                        OnPropertyChanged();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
        }

        public double Minimum { get { return _min; } }

        public double Maximum { get { return _max; } }

        public double Default { get { return _default; } }
    }

    /// <summary>
    /// Push-only control with no value. It keeps one timer, so a repeated push restarts the polling
    /// instead of adding a second timer.
    /// </summary>
    public class ICButtonInterface : ICVCDPropertyInterface, ButtonInterface
    {
        public VCDButtonProperty VCDButtonProperty { get; private set; }
        System.Threading.Timer _updateTimer;
        int _updateCount;

        public ICButtonInterface(PropertyElement element, PropertyInterfaceID id, VCDButtonProperty vcdButtonItf) : base(element, id, vcdButtonItf)
        {
            VCDButtonProperty = vcdButtonItf;
        }

        public void Push()
        {
            // Exceptions from the push or from starting the timer are logged and swallowed.
            try
            {
                // A cancel skips the device push, the events and the timer.
                if (OnPropertyChange().Cancel) { return; }

                VCDButtonProperty.Push();

                OnPropertyChanged();
                _updateCount = 0;
                // After the push, PropertyChanged is raised again at 1 s and then every 0.5 s,
                // nine more times. On the tenth tick every other interface of the property is
                // refreshed. Pushing again disposes the previous timer and starts over.
                if (_updateTimer != null)
                    _updateTimer.Dispose();
                // The callback runs on a thread-pool thread, so PropertyChanged handlers and the
                // sibling Update calls run off the caller's thread. Each tick reschedules the same
                // timer once, which gives one-shot ticks rather than a fixed period.
                _updateTimer = new System.Threading.Timer(o =>
                {
                    OnPropertyChanged();
                    _updateCount++;
                    if (_updateCount < 10)
                        _updateTimer.Change(500, Timeout.Infinite);
                    else
                    {
                        // 変化なしの場合でも 関連する ASM21, 25 のValue表示は更新する
                        foreach (PropertyElement elm in Element.Property.Elements) {
                            foreach (PropertyInterface itf in elm.Interfaces) {
                                // The pushing interface itself is skipped; every other interface
                                // of every element in the property is refreshed from the device.
                                if (itf != this) {
                                    itf.Update();
                                }
                            }
                        }
                            
                    }

                });
                _updateTimer.Change(1000, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
            }
        }

        public override void Reset() { }
    }

    /// <summary>
    /// Choice control over a list of strings from the device. Update caches the list, the default
    /// string and the current string.
    /// </summary>
    public class ICListInterface : ICVCDPropertyInterface, ListValueInterface
    {
        private string _value;
        private string _default;

        private List<string> _values;

        public VCDMapStringsProperty VCDMapStringsProperty { get; private set; }

        public ICListInterface(PropertyElement element, PropertyInterfaceID id, VCDMapStringsProperty vcdmapStrItf) : base(element, id, vcdmapStrItf)
        {
            VCDMapStringsProperty = vcdmapStrItf;
            Update();
        }


        public override void Update()
        {
            base.Update();

            try
            {
                _values = VCDMapStringsProperty.Strings.ToList();
                // Default is an index into Strings. If it is out of range, the default is null and
                // the current string is still read.
                _default = VCDMapStringsProperty.Strings.ElementAtOrDefault(VCDMapStringsProperty.Default);
                _value = VCDMapStringsProperty.String;
            }
            catch(Exception ex)
            {
                // When reading fails, the current value falls back to the default. That default
                // comes from this call or an earlier one, depending on where the failure occurred.
                // The error is written to the console, not to the log.
                _value = _default;
                Console.WriteLine(ex.ToString());
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                try
                {
                    // The comparison is against the cache, and an equal string is not written. The
                    // device write comes before the cache update, so a rejected string leaves the
                    // cache unchanged and is only logged.
                    if (_value != value)
                    {
                        if (OnPropertyChange(value).Cancel) { return; }

                        VCDMapStringsProperty.String = value;

                        _value = value;
                        OnPropertyChanged();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
        }


        public override void Reset()
        {
            // Writes the cached default through the setter. If the device's default index was out
            // of range, this value is null.
            Value = this._default;
        }

        public string Default { get { return _default; } }

        /// <summary>
        /// Returns the list cached by the last successful Update. It is null if the first Update
        /// failed before the strings were read.
        /// </summary>
        public IEnumerable<string> Values { get { return _values; } }
    }

    /// <summary>
    /// On/off control backed by the device switch. Default is always false, so Reset turns the
    /// switch off.
    /// </summary>
    public class ICSwitchInterface : ICVCDPropertyInterface, SwitchInterface
    {
        public bool _value;
        System.Threading.Timer _updateTimer;
        int _updateCount;

        public VCDSwitchProperty VCDSwitchProperty { get; private set; }

        public ICSwitchInterface(PropertyElement element, PropertyInterfaceID id, VCDSwitchProperty vcdSwitchItf) : base(element, id, vcdSwitchItf)
        {
            VCDSwitchProperty = vcdSwitchItf;
            Update();
        }

        public override void Update()
        {
            base.Update();

            try
            {
                // A failed read keeps the previously cached value.
                _value = VCDSwitchProperty.Switch;
            }
            catch { }
        }

        public bool Switch
        {
            get
            {
                return _value;
            }
            set
            {
                try
                {
                    // The steps follow the range class: device write, then cache, then
                    // PropertyChanged, then the refresh timer. A failed write is logged, leaves
                    // the cache unchanged and starts no timer.
                    if (_value != value)
                    {
                        if (OnPropertyChange(value).Cancel) { return; }

                        VCDSwitchProperty.Switch = value;
                        _value = value;

                        OnPropertyChanged();

                        _updateCount = 0;
                        // Polls nine times at 0.5 s intervals after a 1 s delay, then refreshes
                        // the sibling interfaces once. Unlike a button push, this timer raises no
                        // events while polling. A new change disposes the previous timer.
                        if (_updateTimer != null)
                            _updateTimer.Dispose();
                        _updateTimer = new System.Threading.Timer(o =>
                        {
                            _updateCount++;
                            if (_updateCount < 10)
                                _updateTimer.Change(500, Timeout.Infinite);
                            else
                            {
                                // 変化なしの場合でも 関連する ASM21, 25 のValue表示は更新する
                                foreach (PropertyElement elm in Element.Property.Elements) {
                                    foreach (PropertyInterface itf in elm.Interfaces) {
                                        if (itf != this) {
                                            itf.Update();
                                        }
                                    }
                                }

                            }

                        });
                        _updateTimer.Change(1000, Timeout.Infinite);
                    }

                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
            }
        }

        public override void Reset()
        {
            Switch = Default;
        }

        /// <summary>
        /// A fixed false; the device's own default is not read.
        /// </summary>
        public bool Default { get { return false; } }
    }
}
