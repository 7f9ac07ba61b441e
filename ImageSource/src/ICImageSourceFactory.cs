/*
 * Lists the capture devices the imaging control reports and creates image sources for them. A list
 * of names and a name-to-serial map are rebuilt under one lock at construction and whenever the
 * control reports a device-list change; after each such change, listeners get a copy of the new
 * list. Sources can be requested by plain name or as "Name (serial)", and serial lookups and
 * enumeration take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections;
using Util;

using BRARERIX.Imaging;

namespace ImageSource
{
    public class ICImageSourceFactory : ImageSourceFactory
    {
        private BRARERIX.Imaging.ICImagingControl _ic;
        /// <summary>
        /// Created on first use; the same control serves the device scan and the change event.
        /// </summary>
        private BRARERIX.Imaging.ICImagingControl IC
        {
            get { if (_ic == null)
                _ic = new BRARERIX.Imaging.ICImagingControl();
                return _ic; }
        }

        private Dictionary<string, string> _serialDict;
        private List<string> _devices;
        private object _deviceListLock = new object();

        public event System.EventHandler<DeviceListChangedEventArgs> DeviceListChanged;
        protected void OnDeviceListChanged()
        {
            if (DeviceListChanged != null)
                DeviceListChanged(this, new DeviceListChangedEventArgs() { DeviceList = _devices.ToList() });
        }


        /// <summary>
        /// Devices whose names contain an entry here, compared case-insensitively, are left out.
        /// </summary>
        private List<string> IgnoreList = new List<string>()
        {
            "mc4",
        };

        public ICImageSourceFactory()
        {   
            UpdateDeviceList();

           IC.DeviceListChanged += (s, e) =>
           {
               UpdateDeviceList();
               OnDeviceListChanged();               
           };
        }

        /// <summary>
        /// Both collections are replaced, not cleared, under the lock. Each device is selected on
        /// the shared control to read its serial number, so the control's current device changes
        /// during the scan. Invalid devices are skipped, and a device that throws is logged and
        /// skipped.
        /// </summary>
        private void UpdateDeviceList()
        {
            lock (_deviceListLock)
            {                
                _serialDict = new Dictionary<string,string>();
                _devices = new List<string>();
                foreach (Device device in IC.Devices)
                {
                    try
                    {

                        if (IgnoreList
                            .Any(s => device.Name.ToUpper().Contains(s.ToUpper())))
                            continue;

                        string serialNumber = String.Empty;
                        IC.Device = device.Name;
                        if(IC.DeviceValid)
                        {
                        IC.DeviceCurrent.GetSerialNumber(out serialNumber);
                        if (serialNumber == String.Empty)
                            serialNumber = SerialFromName(device.Name);
                        // A second device of the same name throws here, before it is listed twice.
                        _serialDict.Add(device.Name, serialNumber);
                        _devices.Add(device.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException(ex);
                    }
                }
            }
        }

        public ImageSource CreateSource(string name, ImageSourceEventContext context)
        {
            lock (_deviceListLock)
            {
                try
                {
                    // Names may come in as "Name (serial)"; First throws when nothing matches, and
                    // the catch then tries the plain device name. A failure to open the device
                    // itself is passed on.
                    var entry = _serialDict.First(
                        (kv) => kv.Key + " (" + kv.Value + ")" == name);
                    // For example, "Cam (123)" matches the entry with key "Cam" and serial "123",
                    // and the source is opened under "Cam".
                    return new ICImageSource(entry.Key, context);
                }
                catch (InvalidOperationException)
                {
                    if (_devices.Contains(name))
                        return new ICImageSource(name, context);
                    else
                        throw new Exception("Device does not exist.");
                }
            }
        }

        /// <summary>
        /// The lock is taken when enumeration begins and held until it ends or the enumerator is
        /// disposed, so a rebuild waits for any reader.
        /// </summary>
        public IEnumerable<string> Sources
        {
            get
            {
                lock (_deviceListLock)
                    foreach (string device in _devices)
                    {
                        yield return device;
                    }
            }
        }

        #region Static Stuff
        /// <summary>
        /// Returns the absolute value of the name's hash code as text; it is used when a device
        /// reports no serial number.
        /// </summary>
        public static string SerialFromName(string name)
        {
            return Math.Abs(name.GetHashCode()).ToString();
        }        
        #endregion
        #region SourceFactory Stuff
        /// <summary>
        /// Keyed by plain device name; an unknown name returns an empty string.
        /// </summary>
        public string GetDeviceSerialNumber(string name)
        {
            lock (_deviceListLock)
            {
                if (_serialDict.ContainsKey(name))
                    return _serialDict[name];
                return String.Empty;
            }
        }
        #endregion
    }
}
