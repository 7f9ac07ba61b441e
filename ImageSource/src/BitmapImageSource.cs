/*
 * Presents one still image file as a live camera source. The constructor raises the device-prepare
 * event, loads the file into an ImageDescriptor, raises the prepared event, then arms a one-shot
 * timer. Each tick re-arms the timer for 100 ms and sends the same descriptor as a new frame
 * unless paused. The timer callback and Dispose share one lock, so no frame is sent once Dispose
 * has run. StartLive and StopLive only forward events and neither start nor stop the timer.
 */
using System;
using System.Collections.Generic;
using BRARERIX.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using BRARERIX.Image;
using System.Drawing.Imaging;
using System.Threading;

namespace ImageSource
{
    public class BitmapImageSource : ImageSource, IDisposable
    {
        private ImageSourceEventContext _eventContext = null;
        private ImageDescriptor _img = null;

        public BayerFormat BayerFormat { get; private set; }

        System.Threading.Timer timer;

        private string _filename = string.Empty;

        private object lockObj = new object();
        private uint _cpuFeature = 0;

        public BitmapImageSource(string name, ImageSourceEventContext eventContext)
        {

            // Always MONO for file images; nothing in this class changes it afterwards.
            BayerFormat = BayerFormat.MONO;

            if (eventContext == null)
            {
                throw new ArgumentNullException("eventContext");
            }

            _eventContext = eventContext;
            _cpuFeature = NativeMethods.GetCPUFeatures();
            _filename = name;
            _eventContext.OnDevicePrepare();

            // If the file is missing or not a readable image, the Bitmap constructor throws and
            // OnDevicePrepared is never raised.
            Bitmap loadedImage = new Bitmap(name);
            _img = new ImageDescriptor(loadedImage);

            _eventContext.OnDevicePrepared();

            // The single-argument Timer constructor leaves the timer stopped, so the callback
            // first runs after the Change call below. Each tick re-arms with period -1, so ticks
            // never overlap even when a frame handler is slow.
            timer = new Timer((s) => 
            {
                lock(lockObj)
                {
                    // Checked inside the lock because Dispose sets the flag and clears _img under
                    // the same lock. A tick already queued when Dispose runs finds the flag set
                    // and neither sends a frame nor re-arms.
                    if (!_disposed)
                    {
                        // While paused no frame is sent, but the timer keeps re-arming, so frames
                        // resume within about 100 ms of unpausing.
                        if (!_pause)
                            _eventContext.OnImageReady(new ImageReadyEventArgs(_img));
                        timer.Change(100, -1);
                    }
                }
            });

            timer.Change(100, -1);
        }

        /// <summary>
        /// Volatile because the timer thread reads them, and LivePause sets _pause without taking
        /// the lock.
        /// </summary>
        private volatile bool _disposed = false;
        private volatile bool _pause = false;

        public bool LivePause
        {
            get { return _pause; }
            set { _pause = value; }
        }

        private void ReadExifData(Image image)
        {
            PropertyItem[] propItems = image.PropertyItems;
            int iter = 0;
            foreach (PropertyItem propItem in propItems)
            {
                Console.WriteLine("Property Item " + iter.ToString());
                Console.WriteLine("   iD: 0x" + propItem.Id.ToString("x"));
                Console.WriteLine("   type: " + propItem.Type.ToString());
                Console.WriteLine("   length: " + propItem.Len.ToString() + " bytes");
                Console.WriteLine("   Data:" + BitConverter.ToString(propItems[iter].Value));
                iter += 1;
            }
        }

        public IEnumerable<Property> Properties
        {
            get
            {
                List<Property> props = new List<Property>();
                return props;
            }
        }

        public bool DeviceValid
        {
            get { return _img != null; }
        }

        public bool LiveVideoRunning
        {
            get { return true; }
        }

        public void StartLive()
        {
            _eventContext.OnLiveStart();
        }

        public void StopLive()
        {
            _eventContext.OnLiveStop();
        }

        public string SerialNumber
        {
            get { return string.Empty; }
        }

        public override string ToString()
        {
            return _filename;
        }
        /// <summary>
        /// After Dispose _img is null, so this getter throws NullReferenceException.
        /// </summary>
        public Size Size
        {
            get { return _img.Size; }
        }
        /// <summary>
        /// A second call finds _img null and does nothing, so the timer is disposed only once.
        /// </summary>
        public void Dispose()
        {
            lock(lockObj)
            {
                _disposed = true;
                if (_img != null)
                {
                    _img.Dispose();
                    _img = null;
                    timer.Dispose();
                }
            }
        }

        private class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern uint GetCPUFeatures();


            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void sharpness_denoise_apply(img_descriptor dst, img_descriptor src, int sharpness, int denoise, int cpu_features);
        }
    }
}
