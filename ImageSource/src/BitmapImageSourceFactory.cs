/*
 * Creates file-backed image sources. It offers one source, named by the localized "Import_Image"
 * string. CreateSource opens the given path directly when that file exists and otherwise lets the
 * user pick one in a file dialog. The last chosen directory and filter index live in static
 * fields, so every factory instance shares them for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Forms;
using BRARERIX.Image;
using System.Timers;

namespace ImageSource
{
    public class BitmapImageSourceFactory : ImageSourceFactory
    {
        string _deviceName = string.Empty;

        public event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;

        /// <summary>
        /// The resource manager has to be assigned before GetString, so that the device name is
        /// looked up in Localization's resources.
        /// </summary>
        public BitmapImageSourceFactory()
        {
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            _deviceName = Util.LocalizationManager.GetString("Import_Image");
        }

        public string GetDeviceSerialNumber(string name)
        {
            return string.Empty;
        }

        protected void OnDeviceListChanged()
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(this, new DeviceListChangedEventArgs());
            }
        }

        public static string _lastDirectory = string.Empty;
        public static int _lastFilterIndex = 0; //index to remember the last selection in the filter choice in file dialog.

        /// <summary>
        /// Builds one "name (patterns)|patterns" pair per installed GDI+ encoder, then a final "All
        /// Documents" pair that lists every pattern. Substring(8) drops the first eight characters
        /// of the codec name, so "Built-in JPEG Codec" becomes "JPEG Files". The delimiter stays
        /// empty before the first pair so the filter has no leading "|".
        /// </summary>
        private string FileFilter
        {
            get
            {
                string filter = string.Empty;
                var codecInfo = ImageCodecInfo.GetImageEncoders();
                string filterDelimiter = string.Empty;
                string alldocuments = string.Empty;
                foreach (var info in codecInfo)
                {
                    var displayName = info.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                    filter = String.Format("{0}{1}{2} ({3})|{3}", filter, filterDelimiter, displayName, info.FilenameExtension);
                    alldocuments += info.FilenameExtension + ";";

                    filterDelimiter = "|";
                }

                filter = String.Format("{0}{1}{2} ({3})|{3}", filter, filterDelimiter, "All Documents", alldocuments);

                return filter;
            }
        }

        public ImageSource CreateSource(string name, ImageSourceEventContext context)
        {
            if (System.IO.File.Exists(name) == true)
                return new BitmapImageSource(name, context);

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.DefaultExt = "jpg";
            openFileDialog.Filter = FileFilter;
            openFileDialog.FilterIndex = _lastFilterIndex;
            openFileDialog.AddExtension = true;
            // Falls back to the user's documents folder when no directory is remembered or the
            // remembered one no longer exists.
            if (!string.IsNullOrEmpty(_lastDirectory) && System.IO.Directory.Exists(_lastDirectory))
            {
                openFileDialog.InitialDirectory = _lastDirectory;
            }
            else
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            openFileDialog.RestoreDirectory = true;

            openFileDialog.Title = _deviceName;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Remembered only on OK. FileName is the first selected file, even when several
                // are selected.
                _lastFilterIndex = openFileDialog.FilterIndex;
                _lastDirectory = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
                return new BitmapImageSource(openFileDialog.FileName, context);
            }

            // Cancelling the dialog ends in a plain Exception with no message, which callers must
            // catch.
            throw new System.Exception();
        }

        public IEnumerable<string> Sources
        {
            get { return new List<string>() { _deviceName }; }
        }
    }
}
