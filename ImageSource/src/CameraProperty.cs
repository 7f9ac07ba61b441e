namespace ImageSource
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using global::ImageSource.COM;

    /// <summary>
    /// Interface of device
    /// </summary>
    public interface Property : IDisposable
	{
        /// <summary>
        /// Name of Property
        /// </summary>
        string Name {get;}
        /// <summary>
        /// Category of Property
        /// </summary>
        string Category{get;}
        /// <summary>
        /// ID of Property
        /// </summary>
        PropertyID ID {get;}
        /// <summary>
        /// Unique guid of Property
        /// </summary>
        System.Guid Guid {get; }
        IEnumerable<PropertyElement> Elements { get; }

		///<summary>
		///Find Property element by id
		///</summary>
		PropertyElement FindElement ( PropertyElementID id);
        /// <summary>
        /// The video source of this property
        /// </summary>
        ImageSource Source { get; }

    }

    /// <summary>
    /// Property element interface
    /// </summary>
    public interface PropertyElement
	{
        /// <summary>
        /// Unique name of element
        /// </summary>
		string Name { get; }
        /// <summary>
        /// Property interface owning this element
        /// </summary>
        Property Property {get;}
        /// <summary>
        /// Identifier of element
        /// </summary>
        PropertyElementID ID {get;}
        /// <summary>
        /// Unique element Guid
        /// </summary>
        System.Guid Guid {get;}
        /// <summary>
        /// Enumeration of property interfaces
        /// </summary>
        IEnumerable<PropertyInterface> Interfaces {get;}
    }
 
    /// <summary>
    /// Absolute value interface.
    /// Use interface to read and\or write absolute property values
    /// </summary>
	public interface AbsoluteValueInterface : global::ImageSource.PropertyInterface
	{

        /// <summary>
		/// The current (absolute) value of the property interface.
        /// Changing the value will also update the value property of  the associated property element; hence, if there are any other processes are waiting for updated value they will 
        /// be notifed.
		/// </summary>
		double Value { get; set; }
        /// <summary>
        /// Query minimum absolute value property
        /// </summary>
        double Minimum { get; }
        /// <summary>
        /// Query maximum absolute value property
        /// </summary>
        double Maximum { get; }
        /// <summary>
        /// Query default absolute value property
        /// </summary>
        double Default { get; }
        ///<summary>
        ///Value Unit.
        ///</summary>
        string Unit { get; }
        AbsoluteValueDimFunction DimFunction { get; }
    }
    /// <summary>
    /// Button interface.
    /// Use interface to trigger button properties
    /// </summary>
	public interface ButtonInterface : PropertyInterface
	{
        void Push();
    }

    /// <summary>
    /// List value interface.
    /// Use interface to read and\or write list property values
    /// </summary>
	public interface ListValueInterface : PropertyInterface
	{
        /// <summary>
        /// Get or set the list interface value
        /// </summary>
        string Value { get;set; }
        /// <summary>
        /// Return default state of property
        /// </summary>
		string Default { get; }
        /// <summary>/
        /// Return available values
        /// </summary>
        IEnumerable<string> Values { get; }
    }

    public unsafe struct COLOR_ENHANCE_PROP_S
	{
        /// <summary>
        /// Fixed-size buffer, so the struct has a constant marshalled size and can be passed as a
        /// raw property buffer. It requires compiling with unsafe code enabled.
        /// </summary>
        public fixed byte Property[24];
        public int Value;
        public uint Flags;
        public uint Capabilities;
        public int MinValue;
        public int MaxValue;
        public int Default;
    }

    public enum COLOR_ENHANCE_PROP : uint
	{
        COLOR_ENHANCE_PROP_HARDWARE_BY8PATTERN = 12,
    }

    public interface BinningSkippingProperty
	{
        IEnumerable<BinningSkippingDesc> Formats { get; set; }
    }

    /// <summary>
    /// Device Types
    /// </summary>
    [System.Flags()]
	public enum DeviceType : uint
	{
        /// <summary>
        /// Mask covering the sensor type bits; Sensor_Unknown is zero and so cannot be tested with
        /// a flag check.
        /// </summary>
        Sensor_Flags = 15,
        Sensor_Unknown = 0,
        Sensor_Mono = 1,
        Sensor_Bayer = 2,
        Sensor_Color = 4,
    }

    /// <summary>
    /// Absolute value dimension function
    /// </summary>
    public enum AbsoluteValueDimFunction
	{
        Linear = 1,
        Log = 2,
        Other = 3,
    }
    /// <summary>
    /// Bayer format enumeration
    /// </summary>
	public enum BayerFormat
	{
        /// <summary>
        /// Monochome
        /// </summary>
        MONO = 0,
        /// <summary>
        /// Bayer format BGGR
        /// </summary>
        BGGR = 1,
        /// <summary>
        /// Bayer format GBRG
        /// </summary>
        GBRG = 2,
        /// <summary>
        /// Bayer format GRBG
        /// </summary>
        GRBG = 3,
        /// <summary>
        /// Bayer format RGGB
        /// </summary>
        RGGB = 4,
    }
    /// <summary>
    /// Device Classes
    /// </summary>
    public enum DeviceClass : uint
	{
        FWCAM = 0,
        BT878 = 1,
        VID21394 = 2,
        DFG_USB2 = 3,
        UVC = 4,
        UVC_MPIA_CMOS = 5,
        UVC_CCD = 6,
        GIGECAM = 7,
        USBCONVERTER_CONEXANT = 8,
    }

    /// <summary>
    /// Driver class enumerations
    /// </summary>
	public enum DriverClass : uint
	{
        FWCAM = 0,
        BT878 = 1,
        VID21394 = 2,
        DFG_USB2 = 3,
        UVC = 4,
        GIGECAM = 5,
        USBCONVERTER_CONEXANT = 6,
    }
    public interface ImageSource : System.IDisposable
    {
        /// <summary>
        /// The bayer format of this device
        /// </summary>
        BayerFormat BayerFormat { get; }
        /// <summary>
        /// This grabbers collection of device properties
        /// </summary>
        IEnumerable<Property> Properties { get; }
        /// <summary>
        /// Check device status
        /// </summary>
        bool DeviceValid { get; }
        /// <summary>
        /// Query video capturing state
        /// </summary>
        bool LiveVideoRunning { get; }
        /// <summary>
        /// Start live video
        /// </summary>
        void StartLive();
        /// <summary>
        /// Stop live video
        /// </summary>
        void StopLive();
        /// <summary>
        /// Query serial number of device
        /// </summary>
        string SerialNumber { get; }
        /// <summary>
        /// Pause/Continue
        /// </summary>
        bool LivePause { get; set; }
    }
    public interface ImageSourceEventContext
    {
        /// <summary>
        /// Notify of new image available.
        /// </summary>
        /// <param name="e"></param>
        void OnImageReady(ImageReadyEventArgs e);
        /// <summary>
        /// Notiy of lost device.
        /// </summary>
        /// <param name="e"></param>
        void OnDeviceLost(DeviceLostEventArgs e);
        /// <summary>
        /// Notify of device prepare.
        /// </summary>
        void OnDevicePrepare();
        /// <summary>
        /// Notify of device prepared.
        /// </summary>
        void OnDevicePrepared();
        /// <summary>
        /// Notify of live start
        /// </summary>
        void OnLiveStart();
        /// <summary>
        /// Notify of live started
        /// Activate NoImageInLiveMode event
        /// </summary>
        void OnLiveStarted();
        /// <summary>
        /// Notify of device live stop
        /// </summary>
        void OnLiveStop();
        /// <summary>
        /// Notify an invalid property
        /// </summary>
        /// <param name="e"></param>
        void OnPropertyInvalid(PropertyUpdateEventArgs e);
        /// <summary>
        /// Notify a property that will chnage soon.
        /// </summary>
        /// <param name="e"></param>
        void OnPropertyBeforeChange(PropertyUpdateEventArgs e);
        ///<summary>
        ///Notify a property that is currently changing.
        ///</summary>
        ///<param name="e"/>
        void OnPropertyChanging(PropertyUpdateEventArgs e);
        ///<summary>
        ///Notify a property change.
        ///</summary>
        ///<param name="e"></param>
        void OnPropertyChanged(PropertyUpdateEventArgs e);
    }
    /// <summary>
    /// Implementations are discovered by reflection and created through a parameterless
    /// constructor; see VideoCaptureDevice.Factories.
    /// </summary>
    public interface ImageSourceFactory
    {
        /// <summary>
        /// Notify of device list change
        /// </summary>
        event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;
        /// <summary>
        /// Create a snap image source.
        /// </summary>
        /// <param name="name">Devicne name, a file for example</param>
        /// <returns>An image source</returns>
        ImageSource CreateSource(string name, ImageSourceEventContext context);
        /// <summary>
        /// List devices, a directory for example
        /// </summary>
        IEnumerable<string> Sources { get; }
        /// <summary>
        /// Query the serial number of a device.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string GetDeviceSerialNumber(string name);
    }
}
