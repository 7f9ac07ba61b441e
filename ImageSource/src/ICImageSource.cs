/*
 * Opens one capture device by name through the imaging control and turns it into an image source.
 * Frames reach the event context through a frame filter on a sink, and the interface events of
 * every property are forwarded to it as well. The constructor opens the device between
 * OnDevicePrepare and OnDevicePrepared, reads its serial number and colour layout, builds the
 * sink, and only then creates the properties, which read the opened device. The sink is rebuilt
 * whenever the video-format property changes. After disposal, DeviceValid, LiveVideoRunning,
 * StartLive, StopLive and Properties throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARERIX.Imaging;
using Util;
using System.Xml.Linq;
using CameraInfo;

namespace ImageSource
{
    public class ICImageSource : ImageSource,IDisposable
    {

        private bool _disposed;

        public string SerialNumber { get; private set; }

        string _deviceName = string.Empty;

        private BRARERIX.Imaging.ICImagingControl _ic;

        private IEnumerable<Property> _properties;

        /// <summary>
        /// Properties are created only after SetInternalDevice, because their first updates read
        /// the device through IC. If SetInternalDevice throws, OnDevicePrepared is never raised.
        /// </summary>
        public ICImageSource(string name, ImageSourceEventContext eventContext)
        {
            _eventContext = eventContext;
            _eventContext.OnDevicePrepare();
            SetInternalDevice(name);

            InitProperties();
            _eventContext.OnDevicePrepared();
        }

        public BRARERIX.Imaging.ICImagingControl IC
        {
            get { return _ic; }
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has run, or when no control exists.
        /// </summary>
        private void ValidateDevice()
        {

            if (_disposed || _ic == null)
            {
                throw new ObjectDisposedException("Object disposed");
            }
        }

        public override string ToString()
        {
            return _ic.Device;
        }

        public bool IsSony13MP { get; private set; }

        /// <summary>
        /// The name and existence checks sit outside the try, so their own messages reach the
        /// caller, while any exception inside the try becomes a generic open failure. If the
        /// selected device is not valid, the serial number, sink, event handlers and Bayer format
        /// are all left unset.
        /// </summary>
        private void SetInternalDevice(string name)
        {
            Log.WriteLine("SetInternalDevice");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("Invalid device name.");

            _deviceName = name;

            _ic = new BRARERIX.Imaging.ICImagingControl();
            _ic.OverlayBitmapPosition = BRARERIX.Imaging.PathPositions.None;

            if (!_ic.Devices.Any(device => device.Name == name))
                throw new Exception("Device does not exist.");

            _ic.Device = name;

            try
            {
                if (_ic.DeviceValid)
                {                   
                    string	serialNumber = String.Empty;
			        // If the device gives no serial number, one is derived from the name with the
			        // same hash rule the factory uses.
			        if ( _ic.DeviceCurrent.GetSerialNumber( out serialNumber ) )
			        {				        
                        SerialNumber = serialNumber;				        
			        }
                    else
			        {
                        SerialNumber = ICImageSourceFactory.SerialFromName(name);				        
			        }

                    CreateSink();
                    _ic.LiveDisplay = false; // disable live display feature (uses DX Filter Graph)
                    _ic.DeviceLost += _ic_DeviceLost;
                    _ic.ImageAvailableExecutionMode = BRARERIX.Imaging.EventExecutionMode.Invoke;
                    _ic.DeviceLostExecutionMode = BRARERIX.Imaging.EventExecutionMode.Invoke;

                    // This is important
                    // We get the sensor type and color format from the driver properties
                    try
                    {
                        BRARERIXDriverInfoPropertySet driverInfo = new BRARERIXDriverInfoPropertySet(_ic.DeviceCurrent.GetInternalInterface<COM.IKSPropertySet>());
                        CameraInfo.ICameraInformation camInfo = CameraInfo.CameraInformation.Get(_ic.DeviceCurrent.GetInternalInterface<object>());
                        LogDeviceInfo(driverInfo, camInfo);

                        // The flag is true only for the three listed subclass values. If reading
                        // the driver or camera information throws, the flag falls back to false
                        // and the Bayer format to RGGB, and the device still opens.
                        IsSony13MP = driverInfo.DeviceSubClass == 33879 || driverInfo.DeviceSubClass == 33799 || driverInfo.DeviceSubClass == 33863;

                        UpdateBayerFormat(driverInfo, camInfo);
                        
                    }
                    catch 
                    {
                        IsSony13MP = false;
                        BayerFormat = BayerFormat.RGGB;
                    }
                    
                }
            }
            catch
            {
                throw new Exception("Failed to open video capture device.");
            }
        }

        /// <summary>
        /// Monochrome cameras get MONO whatever the driver reports. Otherwise the driver value
        /// picks the layout: -2 asks BayerPatternInfo, using the device name, sensor type and
        /// subclass; 0 to 3 map to BGGR, GBRG, GRBG and RGGB; any other value gives MONO. For
        /// example, 2 gives GRBG.
        /// </summary>
        private void UpdateBayerFormat(BRARERIXDriverInfoPropertySet driverInfo, CameraInfo.ICameraInformation camInfo)
        {
            if (camInfo.DeviceType == CameraInfo.DeviceType.Monochrome)
            {
                BayerFormat = BayerFormat.MONO;
                return;
            }

            switch (driverInfo.ColorEnhancePropValue)
            {
                case -2:
                    BayerFormat = BayerPatternInfo.GetBayerFormat(_ic.Device, camInfo.SensorType, driverInfo.DeviceSubClass);
                    break;
                case 0:
                    BayerFormat = BayerFormat.BGGR;
                    break;
                case 1:
                    BayerFormat = BayerFormat.GBRG;
                    break;
                case 2:
                    BayerFormat = BayerFormat.GRBG;
                    break;
                case 3:
                    BayerFormat = BayerFormat.RGGB;
                    break;

                default:
                    BayerFormat = BayerFormat.MONO;
                    break;
            }
        }

        private void LogDeviceInfo(BRARERIXDriverInfoPropertySet driverInfo, CameraInfo.ICameraInformation camInfo)
        {
            int colorValue = driverInfo.ColorEnhancePropValue;
            string[] bayerStrings = new string[] { "Not Supported", "MONO", "BGGR", "GBRG", "GRBG", "RGGB" };
            Log.WriteLine("ModelName: " + driverInfo.ModelName);
            Log.WriteLine("DeviceClass: " + driverInfo.DeviceClass);
            Log.WriteLine("DeviceSubClass: " + driverInfo.DeviceSubClass);
            Log.WriteLine("Driver Version: " + driverInfo.DriverVersion.ToString());
            // The value is offset by 2 so that -2 maps to index 0. A value above 3 or below -2
            // logs no name, and UpdateBayerFormat's default case makes it MONO.
            Log.WriteLine("Sensor: " + bayerStrings.ElementAtOrDefault(2 + colorValue) + "(" + camInfo.DeviceType.ToString() + ")");
            Log.WriteLine(@"-------------------------------------------------------------");


        }

        /// <summary>
        /// Runs when the device opens and again whenever the video format property changes, so the
        /// sink's frame type follows the current format.
        /// </summary>
        private void CreateSink()
        {
            // Y16 and Y800 are kept in their own grey format, RGB6 stays as RGB6, and every other
            // format is converted to RGB32. Each sink gets a filter that forwards frames to
            // ImageAvailable. The sink it replaces is disposed.
            var oldSink = _ic.Sink;
            if (_ic.VideoFormatCurrent.FrameType.Subtype == BRARERIX.Imaging.MediaSubtypes.Y16 || _ic.VideoFormatCurrent.FrameType.Subtype == BRARERIX.Imaging.MediaSubtypes.Y800)
            {
                var sink = new BRARERIX.Imaging.FrameHandlerSink(false, 0, new BRARERIX.Imaging.FrameType(_ic.VideoFormatCurrent.FrameType.Subtype));
                _ic.Sink = sink;
                FrameFilterContainer container = new FrameFilterContainer(_ic.Device);
                container.ImageAvailable += _ic_ImageAvailable;
                sink.FrameFilters.Add(_ic.FrameFilterCreate(container));
            }
            else if (_ic.VideoFormatCurrent.FrameType.FourCC == "RGB6")
            {
                var sink = new BRARERIX.Imaging.FrameHandlerSink(false, 0, new BRARERIX.Imaging.FrameType("RGB6"));
                _ic.Sink = sink;
                FrameFilterContainer container = new FrameFilterContainer(_ic.Device);
                container.ImageAvailable += _ic_ImageAvailable;
                sink.FrameFilters.Add(_ic.FrameFilterCreate(container));
            }
            else
            {
                var sink = new BRARERIX.Imaging.FrameHandlerSink(false, 0, new BRARERIX.Imaging.FrameType("RGB32"));
                _ic.Sink = sink;
                FrameFilterContainer container = new FrameFilterContainer(_ic.Device);
                container.ImageAvailable += _ic_ImageAvailable;
                sink.FrameFilters.Add(_ic.FrameFilterCreate(container));
            }
            // The old sink is disposed only after the new one has been installed on the control.
            if (oldSink != null)
                oldSink.Dispose();
        }

        private void InitProperties()
        {
            var customProperties = ICPropertyFactory.CreateProperties(this);
            // The binning and skipping property is placed first. It is created after the others
            // are set as the properties, because its first update reads the video format, and
            // before the loop below, so its interfaces get the same event handlers.
            _properties = customProperties;
            customProperties.Insert(0, new ICBinningSkippingProperty(this));

            // Every interface of every property, including the inserted one, forwards its
            // before-change, changed, changing and invalid events to the handlers below.
            foreach (var prop in customProperties)
            {
                foreach (var element in prop.Elements)
                {
                    foreach (var itf in element.Interfaces)
                    {
                        itf.PropertyBeforeChange += itf_PropertyBeforeChange;
                        itf.PropertyChanged += itf_PropertyChanged;
                        itf.PropertyChanging += itf_PropertyChanging;
                        itf.PropertyInvalid += itf_PropertyInvalid;                        
                    }
                }
            }
            _properties = customProperties;
        }

        private void itf_PropertyInvalid(object sender, PropertyUpdateEventArgs e)
        {
            _eventContext.OnPropertyInvalid(e);
        }


        private ImageSourceEventContext _eventContext;

        /// <summary>
        /// Reports the loss to the event context with the name passed at construction.
        /// </summary>
        private void _ic_DeviceLost(object sender, BRARERIX.Imaging.ICImagingControl.DeviceLostEventArgs e)
        {
            _eventContext.OnDeviceLost(new DeviceLostEventArgs(this){ DeviceName=_deviceName});
        }

        private void itf_PropertyChanged(object sender, PropertyUpdateEventArgs e)
        { 
            _eventContext.OnPropertyChanged(e);
        }

        private void itf_PropertyBeforeChange(object sender, PropertyUpdateEventArgs e)
        {
            _eventContext.OnPropertyBeforeChange(e);
        }

        /// <summary>
        /// A video format change rebuilds the sink so the frame type delivered to ImageAvailable
        /// matches the new format; other properties need nothing here.
        /// </summary>
        private void itf_PropertyChanging(object sender, PropertyUpdateEventArgs e)
        {
            switch (e.PropertyID)
            {
                case PropertyID.VideoFormat:
                    {
                        CreateSink();
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Frames from the sink's filter container are passed to the event context as they arrive.
        /// </summary>
        private void _ic_ImageAvailable(object sender, ImageReadyEventArgs e)
        {
            _eventContext.OnImageReady(e);
        }

        /// <summary>
        /// Reads and writes the control directly, without the disposal check.
        /// </summary>
        public bool LivePause
        {
            get
            {
                return _ic.LivePause;
            }
            set
            {
                _ic.LivePause = value;
            }
        }

        public BayerFormat BayerFormat { get; private set; }

        #region ImageSource Interface Implementation

        public bool DeviceValid
        {
            get
            {
                ValidateDevice();
                return _ic.DeviceValid;
            }
        }

        /// <summary>
        /// Returns false for an invalid device instead of asking the control.
        /// </summary>
        public bool LiveVideoRunning
        {
            get
            {
                ValidateDevice();

                if(_ic.DeviceValid)
                    return _ic.LiveVideoRunning;

                return false;
            }
        }

        /// <summary>
        /// Does nothing if the device is invalid or already running; otherwise the start is
        /// bracketed by OnLiveStart and OnLiveStarted.
        /// </summary>
        public void StartLive()
        {
            ValidateDevice();

            if (_ic.DeviceValid)
            {
                if (!_ic.LiveVideoRunning)
                {
                    _eventContext.OnLiveStart();
                    _ic.LiveStart();
                    Console.WriteLine("ICImagingControl::StartLive");
                    _eventContext.OnLiveStarted();
                }
            }
        }

        /// <summary>
        /// Does nothing unless the device is valid and running. Only OnLiveStop is raised, and it
        /// comes before the stop.
        /// </summary>
        public void StopLive()
        {
            ValidateDevice();
            if (_ic.DeviceValid)
            {
                if (_ic.LiveVideoRunning)
                {
                    _eventContext.OnLiveStop();
                    _ic.LiveStop();

                    Console.WriteLine("ICImagingControl::StopLive");
                }
            }
        }

        public IEnumerable<Property> Properties
        {
            get
            {
                ValidateDevice();
                return _properties;
            }

        }

        /// <summary>
        /// A second call returns at once. Otherwise live video is stopped and the sink is detached
        /// from the control before it is disposed; then the control is disposed and dropped, and a
        /// full garbage collection that waits for pending finalizers runs. With disposing false,
        /// only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (_ic != null)
                {
                    if (_ic.LiveVideoRunning)
                        _ic.LiveStop();

                    var sink = _ic.Sink;
                    _ic.Sink = null;
                    if (sink != null)
                        sink.Dispose();

                    _ic.Dispose();
                    _ic = null;

                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Finalization is suppressed because Dispose(true) has already released the control.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
