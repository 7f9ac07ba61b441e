using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageSource
{
    /// <summary>
    /// Virtual property listing the device's video formats. Its Value element selects the format
    /// by its string, e.g. "Y800 (640x480)".
    /// </summary>
    public class ICVideoformatProperty : ICProperty, VideoFormatProperty
    {
        static Guid VideoformatItemGuid = Guid.Parse("{509a3c43-7de5-4c0d-af7a-5c54858027e9}");
        static Guid VideoformatElementGuid = Guid.Parse("{647d10c4-f00b-44ee-8c23-32aa886b9f29}");
        static Guid VideoformatItfGuid = Guid.Parse("{85f5a4e0-29b9-42ce-b628-122874e251ca}");

        public ICVideoformatProperty(ICImageSource source)
            : base(source, PropertyID.VideoFormat, VideoformatItemGuid, "Virtual")
        {
            var interfaces = new List<PropertyInterface>();
            Elements = new List<ICPropertyElement>()
            {
                new ICPropertyElement(this, PropertyElementID.Value, interfaces, VideoformatElementGuid)
            };
            interfaces.Add(new VideoFormatListInterface(Elements.First() as ICPropertyElement));
        }

        public IEnumerable<VideoFormat> Formats { get; set; }

        /// <summary>
        /// The listed format of the given name, e.g. "Y16 (1280x960)", or null.
        /// </summary>
        public VideoFormat FormatFromString(string format)
        {
            return Formats.FirstOrDefault(f => f.Name == format);
        }

        /// <summary>
        /// The format list. Setting a format stops live video, selects the format on the device,
        /// lets the source build a sink for it (changing event), restarts live video if it ran and
        /// raises the changed event.
        /// </summary>
        public class VideoFormatListInterface : ICPropertyInterface, ListValueInterface
        {
            ICImageSource _source;
            ICVideoformatProperty _property;
            string _value;
            string _default;

            public VideoFormatListInterface(ICPropertyElement element)
                : base(element, PropertyInterfaceID.MapStrings)
            {
                Guid = VideoformatItfGuid;
                _property = (ICVideoformatProperty)element.Property;
                _source = (ICImageSource)_property.Source;
                Update();
                // The format the device opened with.
                _default = _value;
            }

            public override bool Available { get { return _property.Formats.Any(); } }
            public override bool ReadOnly { get { return false; } }

            public string Value
            {
                get { return _value; }
                set
                {
                    if (value == _value)
                        return;
                    if (!Values.Contains(value))
                        throw new Exception("Video format does not exist");

                    if (OnPropertyChange(value).Cancel)
                        return;

                    bool live = _source.LiveVideoRunning;
                    if (live)
                        _source.StopLive();
                    _source.IC.VideoFormat = value;
                    _value = value;
                    OnPropertyChanging();
                    if (live)
                        _source.StartLive();

                    OnPropertyChanged();
                }
            }

            public string Default { get { return _default; } }

            public IEnumerable<string> Values { get { return _property.Formats.Select(f => f.Name).ToList(); } }

            public override void Update()
            {
                _property.Formats = _source.IC.VideoFormats.Select(f => new VideoFormat(f.Name, f.Width, f.Height, f.BitsPerPixel)).ToList();
                _value = _source.IC.VideoFormatCurrent.Name;
            }

            public override void Reset()
            {
                Value = Default;
            }

            /// <summary>
            /// Runs after a binning or skipping change: re-reads the formats and selects the one
            /// of the current colour format at the given size, if the device has it.
            /// </summary>
            public void UpdateFromBinning(int width, int height)
            {
                Update();
                string format = _value.Split(' ')[0] + " (" + width + "x" + height + ")";
                if (Values.Contains(format))
                    Value = format;
            }
        }
    }
}
