using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;

namespace ImageSource
{
    /// <summary>
    /// Virtual property listing the binning and skipping modes the device's video formats offer.
    /// </summary>
    class ICBinningSkippingProperty : ICProperty, BinningSkippingProperty
    {
        static Guid BinningSkippingItemGuid = Guid.Parse("{9a5e4faa-f8ff-478e-a9cd-4a1448c9eba5}");
        static Guid BinningSkippingElementGuid = Guid.Parse("{e14ccbc9-bb2f-40ff-b781-54445f0fbf62}");
        static Guid BinningSkippingItfGuid = Guid.Parse("{f88fe9f7-f3d7-4104-8f96-d63179f4f237}");

        public ICBinningSkippingProperty(ICImageSource source)
            : base(source, PropertyID.BinningSkipping, BinningSkippingItemGuid, "Virtual")
        {
            List<PropertyInterface> interfaces = new List<PropertyInterface>();

            Elements = new List<ICPropertyElement>()
            {
                new ICPropertyElement(this, PropertyElementID.Value, interfaces, BinningSkippingElementGuid)
            };

            interfaces.Add(new BinningSkippingListInterface(Elements.First() as ICPropertyElement));
        }


        class BinningSkippingListInterface : ICPropertyInterface, ListValueInterface
        {
            ICImageSource _source;
            string _value;
            string _default;
            List<string> _values;
            List<BinningSkippingDesc> _binningSkippingDescs;

            volatile bool _binningSkippingAvailable = false;
            public override bool Available { get { return _binningSkippingAvailable; } }
            public override bool ReadOnly { get { return (false); } }
            /// <summary>
            /// Update runs inside the constructor, so the value is set, and change events fire,
            /// during construction.
            /// </summary>
            public BinningSkippingListInterface(ICPropertyElement element)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = BinningSkippingItfGuid;
                element.Name = "Binning";

                _source = (Element.Property as ICProperty).Source as ICImageSource;
                Update();
            }

            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (value == null) return;
                    try
                    {
                        if (!_source.DeviceValid) return;
                    }
                    catch { return; }

                    // Only strings from the current Values list are accepted; anything else
                    // throws.
                    if (!_values.Contains(value))
                        throw new Exception("Binning/Skipping mode does not Exist");

                    if (OnPropertyChange().Cancel) return;

                    bool live = _source.LiveVideoRunning;

                    // Live video is stopped around the change and restarted afterwards only if it
                    // was running before.
                    if (live) _source.StopLive();
                    string oldBinningVal = _value;
                    _value = value;
                    // Binning has been changed, check if an update on the video variant format and ROI is necessary.
                    if (_source.Properties != null)
                    {
                        try
                        {
                            ICVideoformatProperty videoFormatProp = (ICVideoformatProperty)_source.Properties.First(p => p.ID == PropertyID.VideoFormat);
                            ICVideoformatProperty.VideoFormatListInterface varFormatProp = (ICVideoformatProperty.VideoFormatListInterface)(videoFormatProp.Elements.First().Interfaces.First());
                            VideoFormat curFmt = videoFormatProp.FormatFromString(varFormatProp.Value);

                            int oldHorFactor = 1;
                            int oldVerFactor = 1;
                            var oldBinSkippingDesc = (Element.Property as ICBinningSkippingProperty).Formats.FirstOrDefault((fmt) => fmt.ToString() == oldBinningVal);
                            if (oldBinSkippingDesc != null)
                            {
                                oldHorFactor = oldBinSkippingDesc.Horizontal;
                                oldVerFactor = oldBinSkippingDesc.Vertical;
                            }

                            // Multiplies by the old factors to recover the unbinned size, e.g.
                            // 640x480 at 2x2 gives 1280x960.
                            int curWidth = curFmt.Width * oldHorFactor;
                            int curHeight = curFmt.Height * oldVerFactor;

                            // Try to find the selected binning mode
                            var curBinSkippingDesc = (Element.Property as ICBinningSkippingProperty).Formats.FirstOrDefault(fmt => fmt.ToString() == value);

                            // If the binning mode was not found, the 'Binning Disabled' mode was selected. 
                            if (curBinSkippingDesc != null)
                            {
                                // Divides by the new factors, e.g. 1280x960 at 4x4 becomes
                                // 320x240.
                                curWidth /= curBinSkippingDesc.Horizontal;
                                curHeight /= curBinSkippingDesc.Vertical;
                            }
                            varFormatProp.UpdateFromBinning(curWidth, curHeight);
                        }
                        catch(Exception exp)
                        {
                            Util.Log.WriteLine(exp.ToString());
                            Util.Log.WriteLine(exp.StackTrace);
                        }
                    }

                    OnPropertyChanging();
                    if (live) _source.StartLive();

                    OnPropertyChanged();
                }
            }
            public string Default
            {
                get
                {
                    return _default;
                }
            }
            public IEnumerable<string> Values
            {
                get
                {
                    return _values.ToList();
                }
            }


            public override void Update()
            {
                if (_source.DeviceValid)
                {
                    // Binning descriptors come first, then skipping ones, each de-duplicated;
                    // Distinct depends on BinningSkippingDesc equality.
                    _binningSkippingDescs = _source.IC.VideoFormatDescs.Where(fmt => fmt.BinningFactorHorizontal > 1 || fmt.BinningFactorVertical > 1).Select(fmt => new BinningSkippingDesc(fmt.BinningFactorHorizontal, fmt.BinningFactorVertical, true)).Distinct().ToList().
                                  Concat(
                                      _source.IC.VideoFormatDescs.Where(fmt => fmt.SkippingFactorHorizontal > 1 || fmt.SkippingFactorVertical > 1).Select(fmt => new BinningSkippingDesc(fmt.SkippingFactorHorizontal, fmt.SkippingFactorVertical, false)).Distinct().ToList()).ToList();


                    (Element.Property as ICBinningSkippingProperty).Formats = _binningSkippingDescs.Select(v => v);

                    _values = _binningSkippingDescs.Select(desc => desc.ToString()).ToList();

                    Util.LocalizationManager.Resource = Localization.ResourceManager;
                    var text = Util.LocalizationManager.GetString("String_BinningDisabled");
                    if (string.IsNullOrEmpty(text))
                        text = "Binning Disabled";
                    // The "disabled" entry sits at index 0 and becomes the default; it has no
                    // descriptor, so choosing it leaves the factors at 1.
                    _values.Insert(0, text);

                    // The property is hidden when the device offers no factor above 1.
                    _binningSkippingAvailable = _binningSkippingDescs.Any(i => i.Vertical > 1 || i.Horizontal > 1);

                    _default = _values.First();

                    // Each update resets the selection to the disabled entry.
                    Reset();
                }
            }
            public override void Reset()
            {
                Value = Default;
            }
        }

        public IEnumerable<BinningSkippingDesc> Formats { get; set; }
    }
}
