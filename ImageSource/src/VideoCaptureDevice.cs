/*
 * Wraps one image source, chosen from factories found by reflection, and re-raises the source's
 * callbacks as .NET events while exposing its properties through typed interfaces. The constructor
 * picks a factory and has it create the source with this object as the callback context.
 * PrepareDevice then caches the list interfaces for format, frame rate, norm, input channel and
 * binning and parses the current frame size; a VideoFormat change rebuilds that cache. Frames
 * arrive through OnImageReady, which also serves SnapImage: the caller sets a flag and waits on a
 * shared handle that the next frame releases after storing an RGB32 copy. Property states can be
 * saved to XML, restored by guid, or reset to defaults.
 */
namespace ImageSource
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using System.Drawing;
    using System.IO;
    using System.Linq;

	/// <summary>
	/// Class used to access video capture devices
	/// </summary>
	public class VideoCaptureDevice : ImageSourceEventContext, IDisposable
    {
        /// <summary>
        /// Lazily built cache holding one instance per factory class. It stays null until Factories
        /// is first read, and it is never rebuilt, so later reads return the same list.
        /// </summary>
        private static List<ImageSourceFactory> _factories;
        #region Static
        public static string DongledDeviceSerial { get; set; }

        /// <summary>
        /// List sources known from factories
        /// </summary>
        static List<ImageSourceFactory> Factories
        {
            get
            {
                try
                {
                    if (_factories == null)
                    {
                        // Scans every assembly loaded at first access for types that implement
                        // ImageSourceFactory. Assemblies loaded afterwards are not seen.
                        var type = typeof(ImageSourceFactory);
                        var types =
                            from assembly in AppDomain.CurrentDomain.GetAssemblies()
                            from assemblyType in assembly.GetTypes()
                            where type.IsAssignableFrom(assemblyType)
                            select assemblyType;
                        _factories = new List<ImageSourceFactory>();
                        foreach (var t in types)
                        {
                            // Interfaces and other non-class types are skipped. Each class is
                            // created through Activator.CreateInstance, which needs a public
                            // parameterless constructor.
                            if (t.IsClass)
                            {
                                _factories.Add((global::ImageSource.ImageSourceFactory)Activator.CreateInstance(t));
                            }
                        }

                        if (_factories != null)
                        {
                            foreach (var f in _factories)
                            {
                                // Forwards each factory's list change to the static
                                // DeviceListChanged with that factory as sender. The foreach
                                // variable is fresh on each iteration, so every lambda keeps its
                                // own factory.
                                f.DeviceListChanged += (s, e) => { OnDeviceListChanged(e, f); };
                            }
                        }
                    }
                    return _factories;
                }
                catch (System.Reflection.ReflectionTypeLoadException ex)
                {
                    // GetTypes fails for an assembly whose types can't all load. Each loader
                    // exception is logged before the exception is rethrown to the caller.
                    foreach (Exception exSub in ex.LoaderExceptions)
                    {
                        Util.Log.WriteException(exSub);
                    }
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// List of device names
        /// </summary>
        public static IEnumerable<String> Devices
        {
            get
            {
                // Flattens the names of all factories in discovery order, so a name listed by two
                // factories appears twice. Every enumeration queries each factory's Sources again.
                return Factories.SelectMany(f => f.Sources);
            }
        }
        /// <summary>
        /// List of device names
        /// </summary>
        public static IEnumerable<String> UniqueDeviceList
        {
            get
            {
                // Each name gets its serial suffix, giving the form the constructor expects.
                return Devices.Select(device => UniqueDeviceName(device));
            }
        }

        /// <summary>
        /// Return the unique name of the device: the device name followed by its serial number in
        /// parentheses, if a serial number is known.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static string UniqueDeviceName(string device)
        {
            // For example, device "Cam A" with serial "1234" gives "Cam A (1234)". An empty serial
            // leaves "Cam A" unchanged.
            return device + ((GetDeviceSerialNumber(device) == string.Empty) ? string.Empty : (" (" + GetDeviceSerialNumber(device) + ")"));
        }

        /// <summary>
        /// Query the serial number of a device from the factory that lists it.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Serial number or an empty string</returns>
        public static string GetDeviceSerialNumber(string name)
        {
            // The first factory listing the name wins when two providers report the same device
            // name.
            foreach (var f in Factories)
            {
                if (f.Sources.Contains(name))
                {
                    return f.GetDeviceSerialNumber(name);
                } 
            }
            // A name no factory lists gives an empty string, which UniqueDeviceName treats as
            // having no serial.
            return string.Empty;
        }

        #endregion
        /// <summary>
        /// Broadcast ready state of device list
        /// </summary>
        public static event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;
        /// <summary>
        /// Nofify device of new available image
        /// </summary>
        public event EventHandler<ImageReadyEventArgs> ImageReady;
        /// <summary>
        /// Notify of lost device
        /// </summary>
        public event EventHandler<DeviceLostEventArgs> DeviceLost;
        /// <summary>
        /// Notify of invalid Property
        /// </summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyInvalid;
        /// <summary>
        /// Notify property is about to change
        /// </summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyBeforeChange;
        /// <summary>
        /// Notify of property state change
        /// </summary>
        public event EventHandler<PropertyUpdateEventArgs> PropertyChanged;
        /// <summary>
        /// Notify of this wrappers live video is about to start
        /// </summary>
        public event EventHandler LiveStart;
        /// <summary>
        /// Notify of this wrappers live video has started
        /// </summary>
        public event EventHandler LiveStarted;
        /// <summary>
        /// Notify of this wrappers live video has stopped
        /// </summary>
        public event EventHandler LiveStop;
        /// <summary>
        /// Off this wrappers preparation.
        /// </summary>
        public event EventHandler DevicePrepare;
        /// <summary>
        /// Off this wrappers preparation finished.
        /// </summary>
        public event EventHandler DevicePrepared;
        
        /// <summary>
        /// Raised from a timer thread when no frame has arrived within 5000 ms after live start, as
        /// armed by CheckIfNoImagesInLiveMode.
        /// </summary>
        public event EventHandler NoImagesInLiveMode;
        /// <summary>
        /// Raised by OnPropertyChanging with its PropertyUpdateEventArgs, which handlers receive
        /// typed as EventArgs.
        /// </summary>
        public event EventHandler PropertyChanging;

		/// <summary>
		/// Check for valid data connection.
		/// Fires image in avail event
		/// </summary>
		/// <param name="e"></param>
		public void OnImageReady(ImageReadyEventArgs e)
		{
            // The count is raised before any handler runs, so the no-image watchdog sees every
            // delivered frame, even one whose handler throws.
            _frameCount++;
            try
            {
                // The profiler section is closed in the finally block even when a handler throws.
                BRARERIX.Helper.InStackProfiler.StartSection("VideoCaptureDevice_OnImageReady");
                try
                {
                    if (ImageReady != null)
                        ImageReady(this, e);
                }
                finally
                {
                    BRARERIX.Helper.InStackProfiler.EndSection();
                }
                // A snapshot is made only when GetNextImage has set the flag. The flag is cleared
                // first, so later frames don't copy again until the next request.
                if (_snapImage)
                {
                    _snapImage = false;
                    if (_lastSnappedImage != null)
                    {
                        // The previous snapshot is disposed and a collection is forced before the
                        // new full-size bitmap is made.
                        _lastSnappedImage.Dispose();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    _lastSnappedImage = e.ImageDescriptor.CreateRGB32Bitmap();
                    // Releases a GetNextImage call waiting for this frame.
                    _waitHandle.Set();
                }
            }
            catch
            {
                // An exception from a handler skips the snapshot but leaves _snapImage set, so the
                // following frame takes it. The handle is still set so that a waiting caller isn't
                // held until its timeout.
                _waitHandle.Set();
            }
        }
        /// <summary>
        /// Static sonnectiom with factory
        /// </summary>
        /// <param name="e"></param>
        /// <param name="f"></param>
        public static void OnDeviceListChanged(DeviceListChangedEventArgs e, ImageSourceFactory f)
        {
            // Static event shared by all instances, raised with the reporting factory as sender.
            if (DeviceListChanged != null)
                DeviceListChanged(f, e);
        }
        /// <summary>
        /// Notify all elements that the device was lost.
        /// </summary>
        /// <param name="e"></param>
        public void OnDeviceLost(DeviceLostEventArgs e)
		{
			// Like the other On methods, this raises the event synchronously on whatever thread
			// calls it, with this object as sender. A handler exception propagates back to the
			// caller.
			if( DeviceLost != null )
                DeviceLost (this, e);
        }
        /// <summary>
        /// Nofify all elemnts that device is loading image source.
        /// </summary>
        public void OnDevicePrepare()
        {
            if (DevicePrepare != null)
                DevicePrepare(this, EventArgs.Empty);
        }
        /// <summary>
        /// Nofify all elemnts that device is image source loaded.
        /// </summary>
        public void OnDevicePrepared()
        {
            if (DevicePrepared != null)
                DevicePrepared(this, EventArgs.Empty);
        }
        /// <summary>
        /// Player has startet video capturing.
        /// </summary>
        public void OnLiveStart()
        {
            if (LiveStart != null)
                LiveStart(this, EventArgs.Empty);
        }
        /// <summary>
        /// Player has startet video capturing.
        /// Activate NoImageInLiveMode event
        /// </summary>
        public void OnLiveStarted()
        {
            // The watchdog is armed or cleared before LiveStarted handlers run, using the running
            // state the source reports at this moment.
            CheckIfNoImagesInLiveMode();
            if (LiveStarted != null)
                LiveStarted(this, EventArgs.Empty);
        }
        /// <summary>
        /// Player has stopped video capturing.
        /// </summary>
        public void OnLiveStop()
        {
            if (LiveStop != null)
                LiveStop(this, EventArgs.Empty);
        }
        /// <summary>
        /// A property has become invalid. Notify elements
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyInvalid(PropertyUpdateEventArgs e)
        {
            if (PropertyInvalid != null)
                PropertyInvalid(this, e);
        }
        /// <summary>
        /// A property is changing .Notify elements
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyChanging(PropertyUpdateEventArgs e)
        {
            if (PropertyChanging != null)
                PropertyChanging(this, e);
        }
        /// <summary>
        /// A property is about to change.Notify elements
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyBeforeChange(PropertyUpdateEventArgs e)
        {
            if (PropertyBeforeChange != null)
                PropertyBeforeChange(this, e);
        }
        private void CheckIfNoImagesInLiveMode()
        {
            // The watchdog exists only while the source reports live video. Otherwise any pending
            // timer is dropped.
            if (LiveVideoRunning)
            {
                // Any earlier timer is disposed first, so a restart never leaves two watchdogs
                // running.
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                var triggerMode = (SwitchInterface)this.FindInterface(PropertyID.TriggerMode, PropertyElementID.Value, PropertyInterfaceID.Switch);
                // When a TriggerMode switch is available and on, no watchdog is armed; the old one
                // has already been disposed.
                if ((triggerMode != null) && triggerMode.Available)
                {
                    if (triggerMode.Switch)
                    {
                        return;
                    }
                }
                // This constructor starts the timer with no due time, so it can't fire before
                // _frameCount is zeroed. Change then fires it once after 5000 ms, and if the count
                // is still 0, NoImagesInLiveMode is raised on a thread-pool thread.
                _timer = new System.Threading.Timer((o) =>
                {
                    if (_frameCount == 0) {
                        if (NoImagesInLiveMode != null)
                            NoImagesInLiveMode(this, EventArgs.Empty);
                    }
                });
                _frameCount = 0;
                _timer.Change(5000, System.Threading.Timeout.Infinite);
            }
            else
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }
        /// <summary>
        /// A property has changed. Notify elements
        /// </summary>
        /// <param name="e"></param>
        public void OnPropertyChanged(PropertyUpdateEventArgs e)
		{
            var propertyID = e.PropertyID;
            switch (propertyID)
            {
                // A new video format is followed by PrepareDevice, so the cached interfaces and
                // VideoFormatCurrent are rebuilt before PropertyChanged handlers see the change.
                case PropertyID.VideoFormat:
                    PrepareDevice();
                    break;
                default:
                    break;
            }

            if (PropertyChanged != null)
                PropertyChanged (this, e);
        }
        private ImageSource _source;
        /// <summary>
        /// Counts consecutive failed bitmap copies in GetNextImage. It is reset only when a copy
        /// succeeds.
        /// </summary>
        private int _scanErrorCnt;
        /// <summary>
        /// Set by GetNextImage and cleared by the frame thread. It is volatile because the two run
        /// on different threads.
        /// </summary>
        volatile bool _snapImage = false;
        /// <summary>
        /// The latest snapshot is owned here: OnImageReady replaces and disposes it, GetNextImage
        /// copies it, and Dispose releases it.
        /// </summary>
        Bitmap _lastSnappedImage = null;
        /// <summary>
        /// These cached interfaces are null when the source lacks the property, element or
        /// interface. The matching Available property then returns false, while the value and list
        /// accessors fail on null.
        /// </summary>
        private ListValueInterface _pVideoformat;
        private ListValueInterface _pFramerates;
        private ListValueInterface _pVideonorm;
        private ListValueInterface _pInputChannel;
        private ListValueInterface _pBinningSkippingMode;
        /// <summary>
        /// Frames seen since the watchdog was last armed. It is written by the frame thread and
        /// read by the timer thread.
        /// </summary>
        private volatile int _frameCount;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Frame size set by PrepareDevice. It stays an empty Size until a format string parses or
        /// a bitmap source supplies one.
        /// </summary>
        public Size VideoFormatCurrent { get; private set; }
        /// <summary>
        /// Factory that created this instance
        /// </summary>
		public ImageSourceFactory Factory { get; private set; }
        /// <summary>
        /// The bayer format of this device
        /// </summary>
        public BayerFormat BayerFormat { get { return _source.BayerFormat; } }
        #region Constructor / Destructor
        /// <summary>
        /// Manual-reset handle shared between the frame thread, which sets it, and GetNextImage,
        /// which waits on it and resets it.
        /// </summary>
        private System.Threading.ManualResetEventSlim _waitHandle = new System.Threading.ManualResetEventSlim(false);
        /// <summary>
        /// Default constructor/initializer
        /// </summary>
        /// <param name="name">Name of device</param>
        public VideoCaptureDevice (string name)
        {
            // find our device
            if (File.Exists(name)) {
                // An existing file path selects the bitmap factory. FirstOrDefault gives null when
                // none was discovered, which leads to the exception below.
                Factory = Factories.FirstOrDefault(f => f is BitmapImageSourceFactory);
            } else {
                foreach (var factory in Factories)
                {
                    // Other names must equal a UniqueDeviceName. For example, "Cam A (1234)"
                    // matches a device listed as "Cam A" with serial "1234", but a bare "Cam A"
                    // does not.
                    if (factory.Sources.Any(device => name == VideoCaptureDevice.UniqueDeviceName(device)))
                    {
                        Factory = factory;
                        break;
                    }
                }
            }

			if (Factory != null)
			{
				// The given name, including any serial suffix, goes to CreateSource, and this
				// object becomes the context the source calls back.
				_source = Factory.CreateSource (name, this);
				// A null source skips PrepareDevice, but the instance is still created.
				if (_source != null) {
					PrepareDevice ();
				}
			} else {
				throw new Exception ("Device does not exist.");
			}
        }
        #endregion

        public override string ToString()
        {
            return _source.ToString();
        }

        public string UniqueName
        {
            get
            {
                // The name comes from the source's ToString, and its serial suffix is looked up
                // again through the factories on each read.
                return VideoCaptureDevice.UniqueDeviceName(Name);
            }
        }
        /// <summary>
        /// Setup interfaces of video caoture device
        /// </summary>
        void PrepareDevice()
        {
            if (_source != null)
            {
                // Each lookup returns null when the property, its Value element or a MapStrings
                // interface is missing. The cast requires any interface that is found to implement
                // ListValueInterface.
                _pVideoformat = (ListValueInterface)FindInterface(PropertyID.VideoFormat, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
                _pFramerates = (ListValueInterface)FindInterface(PropertyID.Framerate, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
                _pVideonorm = (ListValueInterface)FindInterface (PropertyID.VideoNorm, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
                _pInputChannel = (ListValueInterface)FindInterface (PropertyID.InputChannel, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
                _pBinningSkippingMode = (ListValueInterface)FindInterface (PropertyID.BinningSkipping, PropertyElementID.Value, PropertyInterfaceID.MapStrings);
                if (_pVideoformat != null)
                {
                    // Expects a format string such as "Y800 (640x480)": the second space-separated
                    // token with its parentheses stripped gives "640x480" and so a size of 640 by
                    // 480. Strings of any other shape leave VideoFormatCurrent unchanged.
                    var format = VideoFormat.Split(' ');
                    if (format.Length > 1)
                    {
                        format[1] = format[1].Substring(1, format[1].Length - 2);
                        format = format[1].Split('x');
                        if (format.Length > 1)
                        {
                            VideoFormatCurrent = new System.Drawing.Size(Convert.ToInt32(format[0]), Convert.ToInt32(format[1]));
                        }
                    }
                }
                else
                {
                    // Without a video format list, a bitmap source supplies the size directly.
                    // Other sources keep the previous VideoFormatCurrent.
                    if (_source is BitmapImageSource)
                    {
                        var bitmapSource = (BitmapImageSource)_source;
                        VideoFormatCurrent = new System.Drawing.Size(bitmapSource.Size.Width, bitmapSource.Size.Height);
                    }
                }
            }
        }
        #region Public Eigenschaften
        /// <summary>
        /// Current image source
        /// </summary>
        public ImageSource Source { get { return _source; } }

        /// <summary>
        /// Start live video
        /// </summary>
        public void Start()
        {
            _source.StartLive();
        }
        /// <summary>
        /// Stop live video
        /// </summary>
        public void Stop()
        {
            _source.StopLive();
        }
        /// <summary>
        /// List of available video formats
        /// </summary>
        public bool VideoFormatsAvailable
        {
            // Returns true only when the interface exists and reports itself available; check this
            // before using VideoFormats or VideoFormat.
            get { return _pVideoformat != null && _pVideoformat.Available; }
        }
        /// <summary>
        /// Available video formats
        /// </summary>
        public IEnumerable<string> VideoFormats {  get { return _pVideoformat.Values ; } }
        /// <summary>
        /// Current video format
        /// </summary>
        public string VideoFormat
        {
            get { return _pVideoformat.Value; }
            set
            {
                _pVideoformat.Value = value;
            }
        }

        /// <summary>
        /// List of available framerates
        /// </summary>
        public bool FramerateAvailable
        {
            get
            {
                try
                {
                    // An empty value list counts as unavailable, and any exception while listing
                    // the values is also taken as unavailable.
                    return _pFramerates != null && _pFramerates.Available && _pFramerates.Values.ToList().Count > 0;
                }
                catch { return false; }
            }
        }
        /// <summary>
        /// Available framerates
        /// </summary>
        public IEnumerable<string> Framerates { get { return _pFramerates.Values; } }
        /// <summary>
        /// Current framerate
        /// </summary>
        public string Framerate
        {
            get { return _pFramerates.Value; }
            set { _pFramerates.Value = value; }
        }

        /// <summary>
        /// List of available InputChannels
        /// </summary>
        public bool InputChannelAvailable
        {
            get {
                try {
                    // Uses the same test as FramerateAvailable: the interface must exist, be
                    // available and list at least one value.
                    return _pInputChannel != null && _pInputChannel.Available && _pInputChannel.Values.Count() > 0;
                }
                catch { return false; }
            }
        }
        /// <summary>
        /// Available formats
        /// </summary>
        public IEnumerable<string> InputChannels {  get { return _pInputChannel.Values ; } }
        /// <summary>
        /// Current format
        /// </summary>
        public string InputChannel
        {
            get { return _pInputChannel.Value; }
            set { _pInputChannel.Value = value; }
        }

        /// <summary>
        /// List of available video formats
        /// </summary>
        public bool VideoNormAvailable
        {
            get
            {
                try
                {
                    return _pVideonorm != null && _pVideonorm.Available && _pVideonorm.Values.Count() > 0;
                }
                catch { return false; }
            }
        }
        /// <summary>
        /// Available video formats
        /// </summary>
        public IEnumerable<string> VideoNorms { get { return _pVideonorm.Values; } }
        public string VideoNorm
        {
            get { return _pVideonorm.Value; }
            set { _pVideonorm.Value = value; }
        }
        /// <summary>
        /// Toggle or query pause state
        /// </summary>
        public bool Pause { get { return _source.LivePause; } set { _source.LivePause = value; } }
        /// <summary>
        /// Current format
        /// </summary>
        public string BinningSkipping {  
            get { return _pBinningSkippingMode.Value; } 
            set { _pBinningSkippingMode.Value = value; }
        }
        /// <summary>
        /// List of available BinningSkippingModes
        /// </summary>
        public bool BinningSkippingModeAvailable {
            get {
                try {
                    return _pBinningSkippingMode != null && _pBinningSkippingMode.Available && _pBinningSkippingMode.Values.Count() > 0;
                }
                catch { return false; }
            }
        }
        /// <summary>
        /// Available formats
        /// </summary>
        public IEnumerable<string> BinningSkippingModes {  get { return _pBinningSkippingMode.Values ; } }
        #endregion
        #region Public Methode
        /// <summary>
        /// Get device name
        /// </summary>
        public string Name
        {
            // Device name as reported by the source's ToString, which is also what ToString
            // returns.
            get { return _source.ToString(); }
        }
        /// <summary>
        /// Check device status
        /// </summary>
        public bool DeviceValid { get { return _source.DeviceValid; } }
        /// <summary>
        /// Query live video state.
        /// </summary>
        public bool LiveVideoRunning
        {
            get
            {
                return _source.LiveVideoRunning;
            }
        }
        /// <summary>
        /// Strongly typed find
        /// </summary>
        /// <typeparam name="T">Type of interface</typeparam>
        /// <param name="propertyID"></param>
        /// <param name="elementID"></param>
        /// <returns></returns>
        public T FindInterface<T>(PropertyID propertyID, PropertyElementID elementID)
            where T : PropertyInterface
        {
            // Walks Properties by property id, then the elements by element id, then maps T to its
            // interface id. The first match at each level wins.
            if (Properties != null)
            {
                var p = Properties.FirstOrDefault(e => e.ID == propertyID);
                if (p != null)
                {
                    var pe = p.Elements.FirstOrDefault(e => e.ID == elementID);
                    if (pe != null)
                    {

                        // Only the five listed interface types are recognised. Any other T falls
                        // through to default(T), which is null for interface types.
                        Type requestedType = typeof(T);
                        if (requestedType == typeof(AbsoluteValueInterface))
                            return (T)pe.Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.AbsoluteValue);
                        else
                            if (requestedType == typeof(RangeInterface))
                            return (T)pe.Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.Range);
                        else
                            if (requestedType == typeof(ListValueInterface))
                            return (T)pe.Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.MapStrings);
                        else
                            if (requestedType == typeof(SwitchInterface))
                            return (T)pe.Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.Switch);
                        else
                            if (requestedType == typeof(ButtonInterface))
                            return (T)pe.Interfaces.FirstOrDefault(itf => itf.ID == PropertyInterfaceID.Button);
                    }
                }
            }
            return default(T);
        }
        /// <summary>
        /// Find an interface of a property element by its ids
        /// </summary>
        /// <param name="propertyID"></param>
        /// <param name="elementID"></param>
        /// <param name="interfaceID"></param>
        /// <returns></returns>
        public PropertyInterface FindInterface(PropertyID propertyID, PropertyElementID elementID, PropertyInterfaceID interfaceID)
		{
            // Makes the same walk as the generic overload but takes the interface id directly and
            // returns the untyped interface. It returns null when any level has no match.
            if (Properties != null)
            {
                var p = Properties.FirstOrDefault(e => e.ID == propertyID);
                if (p != null)
				{
                    var pe = p.Elements.FirstOrDefault(e => e.ID == elementID);
                    if (pe != null)
                        return pe.Interfaces.FirstOrDefault(itf => itf.ID == interfaceID);
                }
            }
            return null;
        }
        /// <summary>
        /// Collection of DeviceProperty objects
        /// </summary>
        public IEnumerable<Property> Properties 
        { 
            // Read on every lookup rather than cached, so FindInterface always sees the source's
            // current collection.
            get { return _source.Properties; } 
        }
        /// <summary>
        /// Try to snap image with timeout=1s
        /// </summary>
        /// <returns>image or null if none is obtained</returns>
        public Bitmap SnapImage()
        {
            // Called from an ImageReady handler, this waits out the full second, because the
            // snapshot is taken in that same OnImageReady call only after the handlers return.
            return GetNextImage();
        }
        private Bitmap GetNextImage()
        {
            if (_snapImage == false)
            {
                // A release left by a frame whose handler failed while no snapshot was requested
                // is cleared first, so it can't return the previous snapshot at once.
                _waitHandle.Reset();
                _snapImage = true;
            }
            // The result of Wait is not checked. If no frame arrives within 1000 ms, the call
            // returns a copy of the previous snapshot, or null if none was ever taken, and
            // _snapImage stays set for the next frame.
            _waitHandle.Wait(1000);
            // Rearms the handle so the next call waits for a fresh frame.
            _waitHandle.Reset();
            Bitmap Result = null;
            try 
            {
                if (_lastSnappedImage != null)
                {
                    // A copy is returned so the caller owns a bitmap that OnImageReady can't
                    // dispose later.
                    Result = new Bitmap(_lastSnappedImage);
                }
            }
            catch 
			{
                // A failed copy is retried with a new wait. Starting from 0, failures raise the
                // count to 1 and 2 with a retry each time, and at 3 the call returns null. Because
                // only a success resets the count, later failing calls return null without
                // retrying.
                _scanErrorCnt++;
                if (_scanErrorCnt < 3)
				{
                    Result = GetNextImage();
				}
			}
            if (Result != null)
            {
                _scanErrorCnt = 0;
            }
            return Result;
        }
        /// <summary>
        /// Get serial number of device
        /// </summary>
		public string SerialNumber
		{
			get
			{
				return _source.SerialNumber;
			}
		}
		public void SaveDeviceState( string filename )
		{
            // Writes one element per property, named after its ID and carrying its guid as Item.
            // Inside go one child per element, skipping OnePush and any element with a Button
            // interface, holding the element and interface guids and the first interface's value
            // as text. Absolute values use G17 with the invariant culture so they round-trip
            // exactly; other interface types get empty text.
            System.Xml.Linq.XDocument xDoc = new System.Xml.Linq.XDocument(
                new System.Xml.Linq.XDeclaration("1.0", "utf-8", "yes"),
                new System.Xml.Linq.XElement("Properties",
                    from p in Properties
                    select new System.Xml.Linq.XElement(p.ID.ToString(),
                         new System.Xml.Linq.XAttribute("Item", p.Guid.ToString()),
                        from i in
                            (from e in p.Elements where e.ID != PropertyElementID.OnePush && !e.Interfaces.Any(i => i.ID == PropertyInterfaceID.Button) select e.Interfaces.First())
                        select
                                    new System.Xml.Linq.XElement(i.Element.ID.ToString(),
                                        new System.Xml.Linq.XAttribute("Element", i.Element.Guid.ToString()),
                                        new System.Xml.Linq.XAttribute("Interface", i.Guid.ToString()),
                                        i is AbsoluteValueInterface ? ((AbsoluteValueInterface)i).Value.ToString("G17", System.Globalization.CultureInfo.InvariantCulture) :
                                        i is RangeInterface ? ((RangeInterface)i).Value.ToString() :
                                        i is SwitchInterface ? ((SwitchInterface)i).Switch.ToString() :
                                        i is ListValueInterface ? ((ListValueInterface)i).Value.ToString() : ""
                                    ))));
            xDoc.Save(filename);            
        }
        public void LoadDeviceState ( string filename)
        {
            // Entries are matched by guid, so the element names in the file only label them.
            // Properties, elements or interfaces the device lacks are skipped, and values are
            // applied in file order.
            System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Load(filename);
            foreach (var properties in xDoc.Elements())
            {
                foreach (var propertyNode in properties.Elements())
                {
                    Guid itemGuid;
                    // A missing or malformed Item, Element or Interface attribute throws out of
                    // the method, leaving the values already applied in place.
                    itemGuid = Guid.Parse(propertyNode.Attribute("Item").Value);
                    foreach (var element in propertyNode.Elements())
                    {
                        var elementGuid = Guid.Parse(element.Attribute("Element").Value);
                        var interfaceGuid = Guid.Parse(element.Attribute("Interface").Value);
                        var property = Properties.FirstOrDefault(p => p.Guid == itemGuid);
                        if (property != null)
                        {
                            var e = property.Elements.FirstOrDefault(p => p.Guid == elementGuid);
                            if (e != null)
                            {
                                var i = e.Interfaces.FirstOrDefault(ix => ix.Guid == interfaceGuid);
                                if (i != null)
                                {
                                    // Unavailable or read-only interfaces are skipped. A value
                                    // that fails to parse or set is dropped without stopping the
                                    // rest of the file.
                                    if (i.Available && !i.ReadOnly)
                                    {
                                        try
                                        {
                                            // Ids other than these four are ignored. The casts
                                            // assume the interface with that id implements the
                                            // matching type; a mismatch is swallowed by the catch.
                                            switch (i.ID)
                                            {
                                                case PropertyInterfaceID.AbsoluteValue:
                                                    ((AbsoluteValueInterface)i).Value = doubleFromString(element.Value);
                                                    break;
                                                case PropertyInterfaceID.Range:
                                                    ((RangeInterface)i).Value = System.Convert.ToInt32(element.Value);
                                                    break;
                                                case PropertyInterfaceID.Switch:
                                                    ((SwitchInterface)i).Switch = System.Convert.ToBoolean(element.Value);
                                                    break;
                                                case PropertyInterfaceID.MapStrings:
                                                    ((ListValueInterface)i).Value = element.Value;
                                                    break;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, "0,025" parses as 0.025. A value with thousands separators, such as
        /// "1.234,5", becomes "1.234.5" and throws, which LoadDeviceState swallows.
        /// </summary>
        private double doubleFromString ( string val)
        {
            // Commas are turned into dots so files written with a decimal comma still load.
            return double.Parse(val.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
        }
        /// <summary>
        /// Parametersätze auf Defaultwerte setzen
        /// http://www.the-imaging-source.com/forum/viewtopic.php?f=2&t=3506&p=34933&hilit=DeviceInterface#p34933
        /// </summary>
        public void ResetProperties()
        {
            // VideoFormat and Framerate are left alone, so the stream format survives. Every other
            // available, writable interface goes back to its default.
            foreach (var p in Properties)
                if (p.ID != PropertyID.VideoFormat && p.ID != PropertyID.Framerate)
                    foreach (var e in p.Elements)
                    {
                        var itfs = e.Interfaces.ToList();
                        for (int i = 0; i < itfs.Count; ++i)
                        {
                            var itf = itfs[i];
                            // Each branch ends with continue, so an interface is reset as the
                            // first matching type in the order list, absolute, switch, range. Each
                            // failure is swallowed for that interface alone.
                            if (itf.Available && !itf.ReadOnly)
                            {
                                if (itf is ListValueInterface)
                                {
                                    ListValueInterface listItf = (ListValueInterface)itf;
                                    try
                                    {
                                        // The default is looked up among Values. If it isn't
                                        // listed, null is assigned, and any exception from that is
                                        // ignored.
                                        listItf.Value = listItf.Values.FirstOrDefault(v => v == listItf.Default);
                                    }
                                    catch { }
                                    continue;
                                }
                                if (itf is AbsoluteValueInterface)
                                {
                                    AbsoluteValueInterface avInterface = (AbsoluteValueInterface)itf;
                                    try
                                    {
                                        avInterface.Value = avInterface.Default;
                                    }
                                    catch { }
                                    continue;
                                }
                                if (itf is SwitchInterface)
                                {
                                    SwitchInterface sInterface = (SwitchInterface)itf;
                                    try
                                    {
                                        // ToneMapping's Value switch takes its default. Every
                                        // other switch is forced on when it is an Auto or
                                        // AutoMaxValueAuto element or belongs to
                                        // Highlightreduction or PartialScanOffset, and otherwise
                                        // takes its default. For example, an Auto element whose
                                        // Default is false becomes true.
                                        if (p.ID == PropertyID.ToneMapping && e.ID == PropertyElementID.Value)
                                        {
                                            sInterface.Switch = sInterface.Default;
                                        }
                                        else
                                        {
                                            sInterface.Switch = (e.ID == PropertyElementID.Auto
                                                                 || e.ID == PropertyElementID.AutoMaxValueAuto
                                                                 || e.Property.ID == PropertyID.Highlightreduction
                                                                 || e.Property.ID == PropertyID.PartialScanOffset
                                                                 || sInterface.Default);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    continue;
                                }
                                if (itf is RangeInterface)
                                {
                                    RangeInterface rInterface = (RangeInterface)itf;
                                    try
                                    {
                                        rInterface.Value = rInterface.Default;
                                    }
                                    catch { }
                                    continue;
                                }
                            }
                        }
                    }
        }

        #endregion
        #region IDisposable Member
        /// <summary>
        /// Marks that the source, the timer and the snapshot have been released. It stays false
        /// when _source is null, and Dispose then does nothing.
        /// </summary>
        private volatile bool _disposed = false;
        /// <summary>
        /// Release resources
        /// </summary>
        public void Dispose()
        {
            // Only the first call disposes the source, the watchdog timer and the snapshot bitmap.
            // The wait handle stays, since a frame or snapshot on another thread may still use it.
            if (_disposed == false && _source != null)
            {
                _source.Dispose();
                if (_timer != null)
                    _timer.Dispose();
                if (_lastSnappedImage != null)
                    _lastSnappedImage.Dispose();
                _disposed = true;
            }
        }
        #endregion
    }
}
