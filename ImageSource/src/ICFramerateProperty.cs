/*
 * Provides the framerate property: one element holding a string list of the frame rates the opened
 * device reports, each shown as the number's string form. Update runs at construction and fills
 * the list, a string-to-rate map and the default, which is the highest rate; it then selects the
 * rate closest to 30. Setting a value looks up its rate and writes it to the imaging control. Live
 * video is stopped first and restarted afterward if it was running.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    public class ICFramerateProperty : ICProperty
    {
        public ICFramerateProperty(ICImageSource source)
            : base(source, PropertyID.Framerate, Guid.Parse("{EEF737AF-D7ED-46E2-AD34-7790FB095458}"), "Virtual")
        {
            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>() { new ICPropertyElement(this, PropertyElementID.Value,
                interfaces, Guid.Parse("{27F458CC-15FD-4FD7-B968-9CABB71FC457}")) };
            interfaces.Add(new FramerateListInterface(Elements.First() as ICPropertyElement));
        }

        #region FramerateListInterface
        class FramerateListInterface : ICPropertyInterface, ListValueInterface
        {
            private ICImageSource _source;
            private string _value;
            private string _default;
            private List<string> _values;
            private Dictionary<string, float> _fpsDict;

            public override bool Available
            {
                // Stays unavailable until Update has filled the list, which needs a valid device
                // that reports frame rates.
                get { return _values != null; }
            }
            public override bool ReadOnly
            {
                get { return false; }
            }

            public FramerateListInterface(ICPropertyElement element)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = Guid.Parse("{2073909F-C0FC-4BAB-9724-078EFE771580}");
                element.Name = "Framerate";
                _source = (element.Property as ICProperty).Source as ICImageSource;
                Update();

            }


            public string Value
            {
                get { return _value; }
                set
                {                   
                    // An invalid device, or a device whose validity check throws, makes the
                    // assignment return without doing anything.
                    try
                    {
                        if (!_source.DeviceValid)
                            return;
                    }
                    catch
                    {
                        return;
                    }

                    // An unknown string throws here instead of being ignored.
                    if (!_values.Contains(value))
                    {
                        throw new Exception("Framerate does not Exist");
                    }

                    if (OnPropertyChange().Cancel)
                        return;

                    // Live video is stopped around the rate change and restarted only if it was
                    // running before.
                    bool running = _source.LiveVideoRunning;
                    if(running)
                        _source.StopLive();
                    _value = value;


                    _source.IC.DeviceFrameRate = _fpsDict[_value] ;
                    System.Console.WriteLine("ICImagingControl::DeviceFrameRate");


                    if (running)
                        _source.StartLive();

                    OnPropertyChanged();

                }
            }

            public string Default
            {
                get { return _default; }
            }

            public IEnumerable<string> Values
            {
                get { return _values.ToList(); }
            }

            public override void Update()
            {
                if (_source.DeviceValid)
                {

                    if (_source.IC.DeviceFrameRateAvailable)
                    {

                        // The map and the list use the same string form of each rate, so every
                        // list entry can be looked up in the map.
                        _fpsDict = _source.IC.DeviceFrameRates.ToDictionary<float, string>((fps) => fps.ToString());

                        _values = _source.IC.DeviceFrameRates.Select<float, string>((fps) => fps.ToString()).ToList();

                        // The default is the highest rate, while the selection below is the rate
                        // nearest 30. For rates 15, 30 and 60, the default is 60 and the selected
                        // value is 30.
                        _default = _source.IC.DeviceFrameRates.Max().ToString();


                        // The selection goes through the Value setter, so it writes the rate to
                        // the device and raises the change events. On a tie, OrderBy keeps list
                        // order, so with 25 and 35 the one listed first wins.
                        Value = _values.OrderBy<string, float>((item) => Math.Abs(30 - _fpsDict[item]))
                            .First();
                    }
                }

            }

            public override void Reset()
            {
                Value = Default;
            }
        }
#endregion
    }
}
