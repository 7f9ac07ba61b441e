// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Opens a simulated camera, selects its format, frame rate, video norm and input channel,
    /// and runs live video into Sink. Cameras come from the description file (see
    /// CameraCatalog: cameras.xml beside the program, or the file named by BRARERIX_CAMERAS).
    /// With no file there is no camera and nothing throws. A camera that leaves the file while
    /// open is lost: live video stops, DeviceValid turns false and DeviceLost is raised; any
    /// change of the camera list raises DeviceListChanged. The control shows nothing itself.
    /// </summary>
    public class ICImagingControl : IDisposable
    {
        readonly object _sync = new object();
        readonly SynchronizationContext _context;
        SimulatedCamera _camera;
        volatile bool _lost;
        FormatDescription _format;
        VideoFormat[] _formats = new VideoFormat[0];
        VideoFormatDesc[] _formatDescs = new VideoFormatDesc[0];
        VCDPropertyItems _items;
        volatile float _frameRate;
        string _videoNorm;
        string _inputChannel;
        BaseSink _sink;
        LiveSession _live;
        volatile bool _livePause;
        bool _disposed;

        /// <summary>
        /// Captures the current SynchronizationContext (the UI thread's, when made on it) for
        /// events raised in EventExecutionMode.Invoke.
        /// </summary>
        public ICImagingControl()
        {
            _context = SynchronizationContext.Current;
            _items = new VCDPropertyItems(this, null);
            CameraCatalog.Register(this);
        }

        /// <summary>Argument of DeviceLost.</summary>
        public class DeviceLostEventArgs : EventArgs
        {
        }

        /// <summary>The open camera was unplugged (left the description file).</summary>
        public event EventHandler<DeviceLostEventArgs> DeviceLost;

        /// <summary>A camera was plugged in or unplugged. Raised the way DeviceLostExecutionMode says.</summary>
        public event EventHandler DeviceListChanged;

        /// <summary>Stored only: the control draws no overlay.</summary>
        public PathPositions OverlayBitmapPosition { get; set; }

        /// <summary>Stored only: the control has no display; frames reach the application through the sink.</summary>
        public bool LiveDisplay { get; set; }

        /// <summary>
        /// Stored only: this control has no image event; frame filters run on the capture thread.
        /// </summary>
        public EventExecutionMode ImageAvailableExecutionMode { get; set; }

        /// <summary>How DeviceLost and DeviceListChanged are raised (default MultiThreaded: on the polling thread).</summary>
        public EventExecutionMode DeviceLostExecutionMode { get; set; }

        /// <summary>The cameras now attached.</summary>
        public Device[] Devices
        {
            get { return CameraCatalog.Cameras.Select(c => new Device(c)).ToArray(); }
        }

        /// <summary>
        /// The open camera's name ("" when none). Setting a name opens that camera with its
        /// default format and frame rate (stopping live video first); null or "" closes it; an
        /// unknown name throws ArgumentException.
        /// </summary>
        public string Device
        {
            get
            {
                lock (_sync)
                    return _camera != null ? _camera.Description.Name : string.Empty;
            }
            set
            {
                ThrowIfDisposed();
                LiveStop();
                SimulatedCamera camera = null;
                if (!string.IsNullOrEmpty(value))
                {
                    camera = CameraCatalog.Cameras.FirstOrDefault(c => c.Description.Name == value);
                    if (camera == null)
                        throw new ArgumentException("No device named " + value + ".");
                }
                lock (_sync)
                {
                    _camera = camera;
                    _lost = false;
                    var d = camera != null ? camera.Description : null;
                    _format = d != null ? d.DefaultFormat : null;
                    _formats = d != null ? d.Formats.Select(f => new VideoFormat(f)).ToArray() : new VideoFormat[0];
                    _formatDescs = d != null ? d.Formats.Select(f => new VideoFormatDesc(f)).ToArray() : new VideoFormatDesc[0];
                    _frameRate = d != null ? d.DefaultFrameRate : 0;
                    _videoNorm = d != null ? d.VideoNorms.FirstOrDefault() : null;
                    _inputChannel = d != null ? d.InputChannels.FirstOrDefault() : null;
                    _items = new VCDPropertyItems(this, camera);
                }
            }
        }

        /// <summary>A camera is open and still attached.</summary>
        public bool DeviceValid
        {
            get
            {
                lock (_sync)
                    return _camera != null && !_lost;
            }
        }

        /// <summary>The open camera, or null.</summary>
        public Device DeviceCurrent
        {
            get
            {
                lock (_sync)
                    return _camera != null ? new Device(_camera) : null;
            }
        }

        public VideoFormat[] VideoFormats
        {
            get
            {
                lock (_sync)
                    return (VideoFormat[])_formats.Clone();
            }
        }

        /// <summary>One entry per video format, telling its binning and skipping factors.</summary>
        public VideoFormatDesc[] VideoFormatDescs
        {
            get
            {
                lock (_sync)
                    return (VideoFormatDesc[])_formatDescs.Clone();
            }
        }

        /// <summary>The selected video format, or null when no camera is open.</summary>
        public VideoFormat VideoFormatCurrent
        {
            get
            {
                lock (_sync)
                    return _formats.FirstOrDefault(f => f.Description == _format);
            }
        }

        /// <summary>
        /// The selected video format's name, e.g. "Y800 (640x480)". Setting selects the format of
        /// that name: ArgumentException when there is none, InvalidOperationException while live
        /// video runs or no camera is open.
        /// </summary>
        public string VideoFormat
        {
            get
            {
                lock (_sync)
                    return _format != null ? _format.Name : string.Empty;
            }
            set
            {
                lock (_sync)
                {
                    RequireCamera();
                    if (_live != null)
                        throw new InvalidOperationException("Stop live video before changing the video format.");
                    var format = _camera.Description.Formats.FirstOrDefault(f => f.Name == value);
                    if (format == null)
                        throw new ArgumentException("No video format " + value + ".");
                    _format = format;
                }
            }
        }

        public bool DeviceFrameRateAvailable
        {
            get { return DeviceValid; }
        }

        /// <summary>The frame rates the camera offers (frames per second).</summary>
        public float[] DeviceFrameRates
        {
            get
            {
                lock (_sync)
                    return _camera != null ? (float[])_camera.Description.FrameRates.Clone() : new float[0];
            }
        }

        /// <summary>The frame rate; a rate the camera does not offer throws ArgumentException. Takes effect at once.</summary>
        public float DeviceFrameRate
        {
            get { return _frameRate; }
            set
            {
                lock (_sync)
                {
                    RequireCamera();
                    if (!_camera.Description.FrameRates.Any(r => Math.Abs(r - value) < 0.001))
                        throw new ArgumentException("The device does not offer " + value + " frames/s.");
                    _frameRate = value;
                }
            }
        }

        public bool VideoNormAvailable
        {
            get
            {
                lock (_sync)
                    return _camera != null && !_lost && _camera.Description.VideoNorms.Length > 0;
            }
        }

        public string[] VideoNorms
        {
            get
            {
                lock (_sync)
                    return _camera != null ? (string[])_camera.Description.VideoNorms.Clone() : new string[0];
            }
        }

        /// <summary>The selected video norm; one not offered throws ArgumentException.</summary>
        public string VideoNorm
        {
            get
            {
                lock (_sync)
                    return _videoNorm;
            }
            set
            {
                lock (_sync)
                {
                    RequireCamera();
                    if (!_camera.Description.VideoNorms.Contains(value))
                        throw new ArgumentException("No video norm " + value + ".");
                    _videoNorm = value;
                }
            }
        }

        public bool InputChannelAvailable
        {
            get
            {
                lock (_sync)
                    return _camera != null && !_lost && _camera.Description.InputChannels.Length > 0;
            }
        }

        public string[] InputChannels
        {
            get
            {
                lock (_sync)
                    return _camera != null ? (string[])_camera.Description.InputChannels.Clone() : new string[0];
            }
        }

        /// <summary>The selected input channel; one not offered throws ArgumentException.</summary>
        public string InputChannel
        {
            get
            {
                lock (_sync)
                    return _inputChannel;
            }
            set
            {
                lock (_sync)
                {
                    RequireCamera();
                    if (!_camera.Description.InputChannels.Contains(value))
                        throw new ArgumentException("No input channel " + value + ".");
                    _inputChannel = value;
                }
            }
        }

        /// <summary>The open camera's property tree (empty when none is open).</summary>
        public VCDPropertyItems VCDPropertyItems
        {
            get
            {
                lock (_sync)
                    return _items;
            }
        }

        /// <summary>Where live frames go; can't be changed while live video runs.</summary>
        public BaseSink Sink
        {
            get
            {
                lock (_sync)
                    return _sink;
            }
            set
            {
                lock (_sync)
                {
                    if (_live != null)
                        throw new InvalidOperationException("Stop live video before changing the sink.");
                    _sink = value;
                }
            }
        }

        public FrameFilter FrameFilterCreate(FrameFilterImpl impl)
        {
            if (impl == null)
                throw new ArgumentNullException("impl");
            return new FrameFilter(impl);
        }

        /// <summary>While true, live video runs on but no frame is delivered.</summary>
        public bool LivePause
        {
            get { return _livePause; }
            set { _livePause = value; }
        }

        public bool LiveVideoRunning
        {
            get
            {
                lock (_sync)
                    return _live != null;
            }
        }

        /// <summary>
        /// Starts live video: InvalidOperationException without a valid camera or when a frame
        /// filter refuses the frame type. Does nothing when it already runs.
        /// </summary>
        public void LiveStart()
        {
            lock (_sync)
            {
                ThrowIfDisposed();
                if (_live != null)
                    return;
                if (_camera == null || _lost)
                    throw new InvalidOperationException("No valid device.");
                if (_sink != null && _sink.IsDisposed)
                    throw new ObjectDisposedException("Sink");
                var session = new LiveSession(this, _camera, _format, _sink);
                _live = session;
                session.Start();
            }
        }

        /// <summary>Stops live video, if it runs.</summary>
        public void LiveStop()
        {
            LiveSession session;
            lock (_sync)
            {
                session = _live;
                _live = null;
            }
            if (session != null)
                session.Stop();
        }

        public void Dispose()
        {
            LiveStop();
            lock (_sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _camera = null;
                _items = new VCDPropertyItems(this, null);
            }
            CameraCatalog.Unregister(this);
        }

        internal float CurrentFrameRate
        {
            get { return _frameRate; }
        }

        /// <summary>The camera is open here and still attached.</summary>
        internal bool IsServing(SimulatedCamera camera)
        {
            lock (_sync)
                return camera != null && camera == _camera && !_lost;
        }

        /// <summary>From the catalog: the attached cameras changed.</summary>
        internal void OnCamerasChanged(List<SimulatedCamera> cameras)
        {
            LiveSession session = null;
            bool lost = false;
            lock (_sync)
            {
                if (_disposed)
                    return;
                if (_camera != null && !_lost && !cameras.Contains(_camera))
                {
                    _lost = true;
                    lost = true;
                    session = _live;
                    _live = null;
                }
            }
            if (session != null)
                session.Stop();
            if (lost)
                Raise(() =>
                {
                    var handler = DeviceLost;
                    if (handler != null)
                        handler(this, new DeviceLostEventArgs());
                });
            Raise(() =>
            {
                var handler = DeviceListChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            });
        }

        void Raise(Action action)
        {
            if (DeviceLostExecutionMode == EventExecutionMode.Invoke && _context != null)
            {
                _context.Post(_ => action(), null);
                return;
            }
            action();
        }

        void RequireCamera()
        {
            if (_camera == null)
                throw new InvalidOperationException("No device is open.");
        }

        void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException("ICImagingControl");
        }
    }
}
