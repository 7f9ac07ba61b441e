// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// The cameras "attached" to this computer: those in the description file. The file is
    /// BRARERIX_CAMERAS when that variable is set, else cameras.xml beside the program. While a
    /// control is alive the file's time stamp and length are polled; a camera that leaves the
    /// file (or whose description changes) is unplugged, one that appears is plugged in. No file
    /// means no camera; a file that can't be read or parsed is reported on standard error and
    /// the cameras stay as they were.
    /// </summary>
    internal static class CameraCatalog
    {
        public const string EnvironmentVariable = "BRARERIX_CAMERAS";
        const string FileName = "cameras.xml";
        const int PollMilliseconds = 500;

        static readonly object Sync = new object();
        static readonly List<ICImagingControl> Controls = new List<ICImagingControl>();
        static List<SimulatedCamera> _cameras = new List<SimulatedCamera>();
        // The cameras the registered controls were last told about.
        static List<SimulatedCamera> _notified = new List<SimulatedCamera>();
        static bool _loaded;
        static string _stamp;
        static string _lastError;
        static Timer _timer;
        static int _polling;

        /// <summary>The cameras now in the file (read again when it has changed).</summary>
        public static List<SimulatedCamera> Cameras
        {
            get
            {
                lock (Sync)
                {
                    Refresh();
                    return _cameras.ToList();
                }
            }
        }

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(EnvironmentVariable);
                if (!string.IsNullOrEmpty(path))
                    return path;
                string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                if (File.Exists(beside))
                    return beside;
                string location = typeof(CameraCatalog).Assembly.Location;
                if (!string.IsNullOrEmpty(location))
                {
                    string besideAssembly = Path.Combine(Path.GetDirectoryName(location), FileName);
                    if (File.Exists(besideAssembly))
                        return besideAssembly;
                }
                return beside;
            }
        }

        /// <summary>Tells the control about plug and unplug until Unregister.</summary>
        public static void Register(ICImagingControl control)
        {
            lock (Sync)
            {
                Refresh();
                Controls.Add(control);
                if (_timer == null)
                    _timer = new Timer(Poll, null, PollMilliseconds, PollMilliseconds);
            }
        }

        public static void Unregister(ICImagingControl control)
        {
            lock (Sync)
            {
                Controls.Remove(control);
                if (Controls.Count == 0 && _timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        static void Poll(object state)
        {
            // One poll at a time: telling the controls may take a while (stopping live video).
            if (Interlocked.Exchange(ref _polling, 1) == 1)
                return;
            try
            {
                List<SimulatedCamera> cameras;
                List<ICImagingControl> controls;
                lock (Sync)
                {
                    Refresh();
                    if (_notified.SequenceEqual(_cameras))
                        return;
                    _notified = _cameras;
                    cameras = _cameras.ToList();
                    controls = Controls.ToList();
                }
                // Outside the lock: the handlers may come back for the device list.
                foreach (var control in controls)
                {
                    try
                    {
                        control.OnCamerasChanged(cameras);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("BRARERIX.Imaging stand-in: " + ex);
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _polling, 0);
            }
        }

        // Called under Sync. Reads the file again when its stamp has changed. The controls are told
        // by the next poll; when there are none, there is nobody to tell.
        static void Refresh()
        {
            if (!_loaded || Stamp(FilePath) != _stamp)
                Load();
            if (Controls.Count == 0)
                _notified = _cameras;
        }

        // Called under Sync.
        static void Load()
        {
            _loaded = true;
            string path = FilePath;
            string stamp = Stamp(path);
            if (!File.Exists(path))
            {
                _stamp = stamp;
                _cameras = new List<SimulatedCamera>();
                return;
            }

            XDocument doc;
            try
            {
                doc = XDocument.Load(path);
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                // Perhaps half written: keep the cameras and look again at the next poll.
                Report(path + ": " + ex.Message);
                return;
            }
            _stamp = stamp;

            var cameras = new List<SimulatedCamera>();
            foreach (var element in doc.Root == null ? Enumerable.Empty<XElement>() : doc.Root.Elements("camera"))
            {
                CameraDescription description;
                try
                {
                    description = CameraDescription.Parse(element);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
                {
                    Report(path + ": camera " + (string)element.Attribute("name") + " left out: " + ex.Message);
                    continue;
                }
                if (cameras.Any(c => c.Description.Name == description.Name))
                {
                    Report(path + ": second camera named " + description.Name + " left out");
                    continue;
                }
                // An unchanged camera stays the same object, and so keeps its values and stays open.
                var same = _cameras.FirstOrDefault(c => c.Description.Source == description.Source);
                cameras.Add(same ?? new SimulatedCamera(description));
            }
            _cameras = cameras;
        }

        static string Stamp(string path)
        {
            var info = new FileInfo(path);
            if (!info.Exists)
                return "none";
            return path + "|" + info.LastWriteTimeUtc.Ticks + "|" + info.Length;
        }

        static void Report(string message)
        {
            if (message == _lastError)
                return;
            _lastError = message;
            Console.Error.WriteLine("BRARERIX.Imaging stand-in: " + message);
        }
    }
}
