/*
 * Acts as the application model. It owns the current video capture device, keeps settings in XML
 * files under a per-user application-data folder, and snaps single images or image sequences. A
 * snap runs as a task: it grabs a frame, rotates and flips it by ImageTransform, passes it through
 * the filter list and then the enabled plugin overlays. Continuations save the result and report
 * failures through the Error event. SetDevice switches devices, raising DeviceChange before the
 * old device is torn down and DeviceChanged after the new one exists. Per-device state goes to a
 * file named from the device and its serial number. The constructor loads configuration, and Close
 * saves it before closing the device.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Forms;
using ICCapture;

namespace ICCapture.Net
{
    /// <summary>
    /// Settings serialized to and from config.xml. LoadConfiguration copies them into the model,
    /// and SaveConfiguration fills them back from it.
    /// </summary>
    public class AppConfig
    {
        // 設定ファイルの項目をつくる
        public string DeviceName { get; set; }
        /// <summary>
        /// Rotation copied to and from ImageTransform.Angle. It is saved with an int cast.
        /// </summary>
        public int LiveViewAngle { get; set; }
        public bool LiveViewVFlip { get; set; }
        public bool LiveViewHFlip { get; set; }
        public System.Drawing.Rectangle FormPositionSize { get; set; }
        public bool Maximized { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// Copied to and from the model's WdrEnabled flag. It is not read from the camera.
        /// </summary>
        public bool WDREnaled { get; set; }
    }

    //---------------------------------------------------------------------------------------------
    public class MainViewModel
    {
		/// <summary>
		/// A context created once and installed on each thread that calls CreateSyncContext. The
		/// snap continuations are scheduled on it.
		/// </summary>
		private System.Threading.SynchronizationContext _syncCtx = null;
		private FilterList _filterList;

		/// <summary>
		/// Set by the constructor, so it refers to the most recently constructed instance.
		/// </summary>
		public static MainViewModel Instance { get; private set; }

		public static string ApplicationName
		{
			get { return _applicationName; }
		}

		/// <summary>
		/// Stays null until ResetImageSequence first runs. The Start, Stop and Snap wrappers do
		/// nothing while it is null.
		/// </summary>
		public ImageSequenceProcess ImageSequenceProcess { get; private set; }

		/* Current device component  */
		public string DeviceName { get; private set; }

		/// <summary>
		/// Re-raised with this model as sender, forwarding the static device-list event of the
		/// capture device class.
		/// </summary>
		public event EventHandler<ImageSource.DeviceListChangedEventArgs> DeviceListChanged;

		
		public ImageSource.VideoCaptureDevice Device { get; private set; }

		public String SelectedLanguage { get; set; }

		/// <summary>
		/// Raised before a different device replaces the current one, while the old device still
		/// exists.
		/// </summary>
		public event EventHandler DeviceChange;
		/// <summary>
		/// Raised after a device is created in SetDevice or removed in CloseDevice. Device may be
		/// null when it fires.
		/// </summary>
		public event EventHandler DeviceChanged;

		public event EventHandler<ImageSequenceSnapEventArgs> ImageSequenceSnap;
		/// <summary>
		/// Raised from task continuations on failed snaps or saves. Handlers run on the context
		/// chosen by CreateSyncContext.
		/// </summary>
		public event EventHandler<ErrorEventArgs> Error;

		/* Current settings */
		public SequenceSettings SequenceSettings { get; private set; }

		/// <summary>
		/// Replaced in LoadConfiguration. It stays at a default Transform when config.xml cannot be
		/// read.
		/// </summary>
		public Transform ImageTransform { get; set; }

		public MainViewModel()
		{
            // Instance is set first, so code reached from Load can already use it.
            Instance = this;

            // The UI culture is only a default. LoadConfiguration overrides it when config.xml has
            // a language.
            SetLanguage(System.Threading.Thread.CurrentThread.CurrentUICulture);

			_filterList = new FilterList();

			Load();

			try
			{
				// Logging and the version line are best effort. Any failure here is swallowed and
				// does not stop construction.
				Util.Log.Init( ProgramPath );
				Assembly asm = Assembly.GetExecutingAssembly();
				Util.Log.WriteLine( ApplicationName + " " + System.Diagnostics.FileVersionInfo.GetVersionInfo( asm.Location ).FileVersion + " " + System.Diagnostics.FileVersionInfo.GetVersionInfo( asm.Location ).ProductVersion );
			}
			catch { }
		}

        /// <summary>
        /// Throws from the CultureInfo constructor if lang is null or not a known culture name.
        /// LoadConfiguration relies on that throw being caught.
        /// </summary>
        public void SetLanguage(string lang)
        {
            SetLanguage(new System.Globalization.CultureInfo(lang));
        }

        /// <summary>
        /// Stores the culture name, for example "en-US". ShowHelp uses that name to pick a help
        /// file and SaveConfiguration persists it.
        /// </summary>
        public void SetLanguage(System.Globalization.CultureInfo cultureInfo)
        {
            SelectedLanguage = cultureInfo.Name;

            Util.LocalizationManager.SelectLanguage(SelectedLanguage);
        }

        /// <summary>
        /// Does nothing when no handler is attached, so errors then go unreported.
        /// </summary>
        protected void OnError(ErrorID id, Exception ex)
        {
            if (Error != null)
            {
                Error(this, new ErrorEventArgs(id, ex));
            }
        }


		/// <summary>
		/// Subscribes to a static event on every call, so each extra call adds another forwarding
		/// handler.
		/// </summary>
		public void Load()
		{
            ImageSource.VideoCaptureDevice.DeviceListChanged += new EventHandler<ImageSource.DeviceListChangedEventArgs>(VideoCaptureDevice_DeviceListChanged);
			LoadConfiguration();
		}

        private void VideoCaptureDevice_DeviceListChanged(object sender, ImageSource.DeviceListChangedEventArgs e)
        {
			if (DeviceListChanged != null)
			{
				DeviceListChanged(this, e);
			}
		}

		/// <summary>
		/// Configuration is saved before the device is closed, because SaveConfiguration reads
		/// Device.UniqueName. The device is closed even when saving throws.
		/// </summary>
		public void Close()
		{
            try
            {
                SaveConfiguration();
            }
            finally
            {
                CloseDevice();
            }
		}

        /// <summary>
        /// Uses the startup folder if it contains any .chm file, and otherwise falls back to a
        /// relative documentation folder.
        /// </summary>
        public void ShowHelp()
        {
            string path = Application.StartupPath;
            if (!Directory.GetFiles(path).Where(f => Path.GetExtension(f) == ".chm").Any())
                path = "..\\..\\..\\doc\\barcode_net\\";

            string helpPath_en = Path.Combine(path, "IC Measure 1.0 Help en-US.chm");
            // The language-specific file name embeds the selected culture name, such as "de-DE".
            // The en-US file is the fallback, and a FileNotFoundException is thrown when neither
            // exists.
            string helpPath = Path.Combine(path,
                string.Format("IC Measure 1.0 Help {0}.chm", Util.LocalizationManager.SelectedLanguage));

            if (File.Exists(helpPath))
                System.Diagnostics.Process.Start(helpPath);
            else if (File.Exists(helpPath_en))
                System.Diagnostics.Process.Start(helpPath_en);
            else
                throw new FileNotFoundException();
        }

        public IEnumerable<IImageTransform> SupportedFilters
        {
            get { return FilterList.SupportedFilters; }
        }

		/// <summary>
		/// Start(true) is used here, while ResetImageSequence restarts with Start(false).
		/// </summary>
		public void StartImageSequence()
		{
			if (ImageSequenceProcess != null)
			{
				ImageSequenceProcess.Start(true);
			}
		}

		public void StopImageSequence()
		{
			if (ImageSequenceProcess != null)
			{
				ImageSequenceProcess.Stop();
			}
		}

		public void SnapImageSequence()
		{
			if (ImageSequenceProcess != null)
			{
				ImageSequenceProcess.Snap();
			}
		}

		/// <summary>
		/// Rebuilds the sequence process for the current settings and device. The first call
		/// creates the process and attaches the snap handler exactly once. Later calls stop it,
		/// re-initialise it, and restart it only if it was running. So the first call never starts
		/// a sequence.
		/// </summary>
		public void ResetImageSequence()
		{
			bool running = false;
			if (ImageSequenceProcess != null)
			{
				running = ImageSequenceProcess.IsRunning;
				ImageSequenceProcess.Stop();
			}
			else
			{
				ImageSequenceProcess = new ImageSequenceProcess();
				// Each sequence snap takes a fresh snap, saves it under the event's file name, and
				// then re-raises the event to this model's listeners.
				ImageSequenceProcess.ImageSnapped += (s,e) => { this.SaveImageFromSnapTask(e.Filename, FilterPipelineManager.SnapImageAsync()); if(ImageSequenceSnap != null) ImageSequenceSnap(this,e); };
			}

			ImageSequenceProcess.Init(SequenceSettings, Device);

			if (running)
			{
				ImageSequenceProcess.Start(false);
			}
		}

		/// <summary>
		/// The pipeline always runs in the same order: grab with transform, then filters, then
		/// overlays. Any exception leaves the returned task faulted rather than throwing to the
		/// caller.
		/// </summary>
		public System.Threading.Tasks.Task<Bitmap> SnapImageAsync()
		{
			Task<Bitmap> task = new Task<Bitmap>(() =>
			{
				Bitmap bmp = SnapImage();
				ApplyFilters(ref bmp);
                RenderOverlay(ref bmp);
				return bmp;
			});

			// Created cold and started here, so the work runs on the default task scheduler.
			task.Start();

			return task;
		}


        /// <summary>
        /// Turns every failure into one exception carrying the localized snap-failed message,
        /// including a null result from the transform and a null Device. The inner exception is not
        /// kept.
        /// </summary>
        private Bitmap SnapImage()
        {
            try
            {
                Bitmap img = ImageUtil.TransformBitmap(Device.SnapImage(), ImageTransform.Angle, ImageTransform.VFlip, ImageTransform.HFlip);
                if (img == null)
                    throw new Exception();
                return img;
            }
            catch
            {
                throw new Exception(Localization.String_FailedToSnap);
            }
        }

        /// <summary>
        /// Draws only plugins that report HasOverlay, drawing into the same bitmap in
        /// enabled-plugin order. Any failure becomes the localized overlay error.
        /// </summary>
        public void RenderOverlay(ref Bitmap image)
        {
            try
            {
                foreach (PluginInterface.IPlugin plugin in PluginInterface.PluginManager.EnabledPlugins)
                {
                    if (plugin.HasOverlay)
                        plugin.RenderOverlay(image);
                }
            }
            catch
            {
                throw new Exception(Localization.String_FailedToRenderOverlay);
            }
        }
        
        /// <summary>
        /// Wraps the bitmap for the filter list with parameters taken from the device source. A
        /// filter error is only logged, and the unfiltered descriptor is used instead. Other
        /// failures, such as a null Device, become the localized filter-list error.
        /// </summary>
        private void ApplyFilters(ref Bitmap image)
		{
            try
            {
                BRARERIX.Image.ImageDescriptor resulting_image;

                BRARERIX.Image.ImageDescriptor id = new BRARERIX.Image.ImageDescriptor(image);

                ImageTransformParameters ip = new ImageTransformParameters(Device.Source);

                try
                {
                    resulting_image = FilterList.NotifyNewImage(id, ip);
                }
                catch (Exception ex)
                {
                    Util.Log.WriteLine(Localization.String_FilterListError);
                    Util.Log.WriteException(ex);
                    resulting_image = id;
                }

                // Create a new image based on bitmap data.
                image = resulting_image.CreateRGB32Bitmap(ref image, false);
            }
            catch
            {
                throw new Exception(Localization.String_FilterListError);
            }
		}

		/// <summary>
		/// TaskScheduler.FromCurrentSynchronizationContext throws when the thread has no current
		/// context, so this must run before it. The base SynchronizationContext posts work to the
		/// thread pool, so continuations do not come back to the calling thread. This also holds on
		/// a UI thread, because the existing context is replaced.
		/// </summary>
		public void CreateSyncContext()
		{
			if (_syncCtx == null)
				_syncCtx = new SynchronizationContext();

			if (SynchronizationContext.Current != _syncCtx)
				SynchronizationContext.SetSynchronizationContext(_syncCtx);
		}

		public void SaveImageFromSnapTask(string filename, Task<Bitmap> task)
		{
			SaveImageFromSnapTask(task, new Action<Bitmap>( img => SaveImage(img, filename) ), null );
		}

        /// <summary>
        /// Runs the continuation only when task is non-null. continueWithAction runs first, even
        /// when the snap failed. A faulted task is reported as SnapError. On success, overlays are
        /// drawn before a receives the image. IO errors and unknown-format errors are logged and
        /// reported, while any other exception is only logged.
        /// </summary>
        public void SaveImageFromSnapTask(Task<Bitmap> task, Action<Bitmap> a, Action continueWithAction = null)
        {
            this.CreateSyncContext();

            if (task != null)
            {
                task.ContinueWith(t =>
                {
                    if (continueWithAction != null)
                        continueWithAction();

                    if (t.IsFaulted)
                        OnError(ErrorID.SnapError, t.Exception);
                    else if (t.IsCompleted)
                    {
                        // The using statement disposes the task's bitmap once the continuation
                        // ends.
                        using (Bitmap bmp = t.Result)
                        {
                            try
                            {
                                Bitmap image = bmp;
                                RenderOverlay(ref image);
                                a(image);
                                image.Dispose();
                            }
                            catch (IOException ex)
                            {
                                Util.Log.WriteException(ex);
                                OnError(ErrorID.IOError, ex);
                            }
                            catch (UnknownImageFormatException ex)
                            {
                                Util.Log.WriteException(ex);
                                OnError(ErrorID.Unknown, ex);
                            }
                            catch (Exception ex)
                            {
                                Util.Log.WriteException(ex);
                            }
                        }
                    }
                }
        , TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Same flow as SaveImageFromSnapTask, but without the extra overlay pass or pre-action.
        /// Only IO errors and unknown-format errors are reported.
        /// </summary>
        public void SnapAndSaveImage(string filename)
        {
            this.CreateSyncContext();

            this.SnapImageAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                    OnError(ErrorID.SnapError, t.Exception);
                else if (t.IsCompleted)
                {
                    using (Bitmap bmp = t.Result)
                    {
                        try
                        {
                            SaveImage(bmp, filename);
                        }
                        catch (IOException ex)
                        {
                            OnError(ErrorID.IOError, ex);
                        }
                        catch (UnknownImageFormatException ex)
                        {
                            OnError(ErrorID.Unknown, ex);
                        }
                    }
                }
            }
           , TaskScheduler.FromCurrentSynchronizationContext());

        }

        /// <summary>
        /// The quality comes from the sequence settings, so SequenceSettings must already be
        /// loaded.
        /// </summary>
        public void SaveImage(Bitmap image, string filename, bool transform = true)
        {
            ImageUtil.SaveImage(image, filename, this.SequenceSettings.JpegQuality);
        }

		public List<string> DeviceList
		{
			get { return ImageSource.VideoCaptureDevice.Devices.ToList(); }
		}

        public List<string> UniqueDeviceList
        {
            get { return ImageSource.VideoCaptureDevice.UniqueDeviceList.ToList(); }
        }     

		/// <summary>
		/// Any exception from SetDevice leaves Device null. A null or invalid device then surfaces
		/// only as NoDeviceException.
		/// </summary>
		public void InitDevice( string name )
		{
			try
			{
				SetDevice(name);
			}
			catch
			{
				Device = null;
			}

			if ((Device == null) || (!Device.DeviceValid))
				throw new NoDeviceException();
        }

        /// <summary>
        /// Only starts an idle, valid device, clearing a pause first. Calling it again while the
        /// device is live does nothing.
        /// </summary>
        public void StartLive()
        {
            if (Device!=null && Device.DeviceValid)
            {
                if (!Device.LiveVideoRunning)
                {
                    if (Device.Pause)
                        Device.Pause = false;
                    Device.Start();
                }
            }
        }

        /// <summary>
        /// Each value is applied only when the device reports that setting as available. The
        /// framerate is set after the format, the same order the format probing below uses when it
        /// reads Framerates after setting VideoFormat.
        /// </summary>
        public void UpdateDeviceSettings(string fmt, string fps, string videoNorm, string inputChannel)
        {
            if (Device != null && Device.DeviceValid)
            {
                if (Device.VideoNormAvailable)
                    Device.VideoNorm = videoNorm;

                if (Device.VideoFormatsAvailable)
                    Device.VideoFormat = fmt;

                if (Device.InputChannelAvailable)
                    Device.InputChannel = inputChannel;

                if (Device.FramerateAvailable)
                    Device.Framerate = fps;
            }
        }

        public void StopLive()
        {
            if (this.Device != null && this.Device.DeviceValid && this.Device.LiveVideoRunning)
            {
                this.Device.Stop();
            }
        }

        /// <summary>
        /// Writes the camera switch only if the device exposes it. The WdrEnabled flag below is not
        /// changed here.
        /// </summary>
        public void SetCameraWdrEnable(bool enable)
        {
            if (this.Device != null && this.Device.DeviceValid)
            {
                ImageSource.SwitchInterface wdrEnable = (ImageSource.SwitchInterface)this.Device.FindInterface(ImageSource.PropertyID.WDR,
                    ImageSource.PropertyElementID.Value, ImageSource.PropertyInterfaceID.Switch);

                if (wdrEnable != null)
                    wdrEnable.Switch = enable;
            }
        }

        /// <summary>
        /// A stored preference loaded from and saved to config.xml, separate from the camera's own
        /// switch.
        /// </summary>
        public bool WdrEnabled { get; set; }

        public void SetToneMappingEnable(bool enable)
        {
            if (this.Device != null && this.Device.DeviceValid)
            {
                ImageSource.SwitchInterface toneMappingEnable = (ImageSource.SwitchInterface)this.Device.FindInterface(ImageSource.PropertyID.ToneMapping,
                         ImageSource.PropertyElementID.Value, ImageSource.PropertyInterfaceID.Switch);

                if (toneMappingEnable != null)
                    toneMappingEnable.Switch = enable;
            }
        }

        /// <summary>
        /// Reads the live switch value. Returns false when there is no valid device or no
        /// tone-mapping switch.
        /// </summary>
        public bool ToneMappingEnabled
        {
            get
            {
                if (this.Device != null && this.Device.DeviceValid)
                {
                    ImageSource.SwitchInterface toneMappingEnable = (ImageSource.SwitchInterface)this.Device.FindInterface(ImageSource.PropertyID.ToneMapping,
                             ImageSource.PropertyElementID.Value, ImageSource.PropertyInterfaceID.Switch);

                    if (toneMappingEnable != null)
                        return toneMappingEnable.Switch;
                }

                return false;
            }
        }

        /// <summary>
        /// The order gives resolution priority when choosing a format. The first entry that matches
        /// a candidate's name wins.
        /// </summary>
        private static string[] common_formats = new string[]{"2560x2048","2592x1944","2560x1600","2048x1536","1920x1200","1920x1080","1280x720",
            "1600x1200","1280x1024","1280x720","1200x800","1024x768","800x600","854x450","800x480","720x480","768x567","640x480","320x240","320x200"};

        /// <summary>
        /// Returns null when the current format name already contains "Y16". Otherwise it looks for
        /// a Y16 format at the current resolution. Failing that, it takes the Y16 format with the
        /// nearest pixel count. Example: current 1280x960 (1,228,800 pixels) against 1280x1024
        /// (diff 81,920) and 1024x768 (diff 442,368) picks 1280x1024.
        /// </summary>
        public string WDRCompatibleVideoformat
        {
            get
            {
                if (!Device.VideoFormat.Contains("Y16"))
                {
                    Size s = Device.VideoFormatCurrent;

                    string fmtStr = s.Width + "x" + s.Height;
                    
                    var fmt =  Device.VideoFormats.FirstOrDefault(format => format.Contains(fmtStr) && format.Contains("Y16"));
                    
                    if (fmt != null)
                        return fmt;
                    else
                    {
                        int pixels = s.Width * s.Height;
                        
                        ImageSource.ICVideoformatProperty videoformatProperty = (ImageSource.ICVideoformatProperty)Device.Properties.FirstOrDefault(p => p.ID == ImageSource.PropertyID.VideoFormat);
                        
                        if (videoformatProperty != null)
                        {
                            var format = videoformatProperty.Formats.Where(f => f.Name.Contains("Y16"))
                           .OrderBy(item => Math.Abs(pixels - (item.Width * item.Height))).First();

                            return format.Name;

                        }
                    }

                }

                return null;
            }

        }

		/// <summary>
		/// Applies no filters or overlays, and exceptions pass through to the caller. The flips are
		/// passed as vFlip then hFlip, the order TransformBitmap takes in SnapImage().
		/// </summary>
		public Bitmap SnapImage(float angle, bool hFlip, bool vFlip)
		{
            return ImageUtil.TransformBitmap(Device.SnapImage(), angle, vFlip, hFlip);
		}

		/// <summary>
		/// Stops any sequence before the device. State is saved only for a valid device.
		/// DeviceChanged fires with Device already null, so the filter list is not given a new
		/// source.
		/// </summary>
		public void CloseDevice()
		{
			StopImageSequence();
			if (Device != null)
			{
				if (Device.DeviceValid)
				{
					if(Device.LiveVideoRunning)
						Device.Stop();
					
					SaveDeviceState();
				}
				Device.Dispose();
				Device = null;

                this.OnDeviceChanged();
			}
		}

		/// <summary>
		/// Probes candidates by setting Device.VideoFormat on each one, so the device is left in
		/// the last probed format.
		/// </summary>
		private ImageSource.VideoFormat VideoFormat
		{
			get
			{
				// find property
				ImageSource.VideoFormatProperty videoformatProperty = (ImageSource.VideoFormatProperty)Device.Properties.FirstOrDefault(p => p.ID == ImageSource.PropertyID.VideoFormat);
				
				// sort by size
				List<ImageSource.VideoFormat> lst = videoformatProperty.Formats.ToList();
				// Negating the pixel-count difference sorts the list largest resolution first.
				lst.Sort(new Comparison<ImageSource.VideoFormat>((ImageSource.VideoFormat a, ImageSource.VideoFormat b) => ((a.Width * a.Height) - (b.Width * b.Height)) * -1));

				/*
				Y800, Format0 - Y800
				Y800, Format7 - Y800_640x480_Mode0
				*/

				List<ImageSource.VideoFormat> videoformats;

                // Candidates are grouped by colour-format name in the listed order, keeping size
                // order within each group. Only formats whose highest framerate exceeds 1 are
                // kept.
                videoformats = new string[] { "RGB32", "RGB24", "UYVY", "YUY2", "BY8", "Y800" }
						.SelectMany(fmt => lst.Where(f => f.Name.Contains(fmt)))
						.Where(fmt => (fmt != null))
						.Where(fmt =>
						{
							Device.VideoFormat = fmt.Name;

							return (Device.Framerates.Select(s => float.Parse(s)).Max() > 1);
						}).ToList();

                // Resolution priority wins over colour format. A 2560x2048 candidate of any kept
                // type beats a smaller RGB32 one.
                ImageSource.VideoFormat findFormat = common_formats.SelectMany(fmt => videoformats.Where(f => f.Name.Contains(fmt)))
                    .Where(fmt => (fmt != null))
                    .Select(fmt => fmt).ToList().FirstOrDefault();

                return findFormat;
			}
		}

		/// <summary>
		/// Chooses an automatic video format and framerate, then resets properties. Framerates are
		/// probed only when the device offers them; otherwise every size-sorted format is a
		/// candidate. With no common-resolution match, the first candidate is used, and First()
		/// requires at least one.
		/// </summary>
		private void PrepareDevice()
		{
			ImageSource.VideoFormatProperty videoformatProperty = (ImageSource.VideoFormatProperty)Device.Properties.FirstOrDefault(p => p.ID == ImageSource.PropertyID.VideoFormat);
            if (videoformatProperty!=null)
			{
				// sort by size
				List<ImageSource.VideoFormat> lst = videoformatProperty.Formats.ToList();
				lst.Sort(new Comparison<ImageSource.VideoFormat>((ImageSource.VideoFormat a, ImageSource.VideoFormat b) => ((a.Width * a.Height) - (b.Width * b.Height)) * -1));

				/*
				Y800, Format0 - Y800
				Y800, Format7 - Y800_640x480_Mode0
				*/

				List<ImageSource.VideoFormat> videoformats = new List<ImageSource.VideoFormat>();
				if (Device.FramerateAvailable)
				{
                    videoformats = new string[] { "RGB32", "RGB24", "UYVY", "YUY2", "BY8", "Y800" }
							      .SelectMany(fmt => lst.Where(f => f.Name.Contains(fmt)))
							      .Where(fmt => (fmt != null))
							      .Where(fmt =>
							      {
								      Device.VideoFormat = fmt.Name;

								      return (Device.Framerates.Select(s => float.Parse(s)).Max() > 1);
							      }).ToList();
				}
				else
				{
					videoformats = lst;
				}

                ImageSource.VideoFormat findFormat = common_formats.SelectMany(fmt => videoformats.Where(f => f.Name.Contains(fmt)))
                    .Where(fmt => (fmt != null))
                    .Select(fmt => fmt).ToList().FirstOrDefault();


                if (findFormat != null)
				{
					Device.VideoFormat = findFormat.Name;
					if (Device.FramerateAvailable)
					{
						// The framerate is derived from the chosen format's size and bit depth by
						// GetAutoFramerate.
						Device.Framerate = GetAutoFramerate(findFormat);
					}
				}
				else
				{
					Device.VideoFormat = videoformats.First().Name;
					if (Device.FramerateAvailable)
					{
						Device.Framerate = Device.Framerates.ToList()[0];
					}
				}
			}

			// Resetting properties happens even when no video-format property was found.
			if(Device.Properties != null && Device.Properties.Count() > 0 )
				Device.ResetProperties();
		}

		/// <summary>
		/// Returns true only when a saved state file exists and loads. A missing file or a failed
		/// load both fall back to PrepareDevice and return false.
		/// </summary>
		public bool LoadDeviceState()
		{
			try
			{
				string filename = Path.Combine(ProgramPath, Device.ToString() + "_" + Device.SerialNumber + ".xml");
				if (File.Exists(filename))
				{
					Device.LoadDeviceState(filename);
					return true;
				}
			}
			catch
			{ // file not available, try our best...
			}
			PrepareDevice();
			return false;
		}

		/// <summary>
		/// Tries framerates from highest to lowest. It returns the first one where
		/// width*height*bitsPerPixel*fps/1024/1024 is at most 2048. Example: 640x480 at 32 bits and
		/// 30 fps gives 281.25, so 30 is accepted. A parse failure or no match returns the device's
		/// first listed framerate.
		/// </summary>
		private string GetAutoFramerate(int width, int height, int bitsPerPixel)
		{
			try
			{
				List<float> framerates = Device.Framerates.Select(fps => float.Parse(fps)).ToList();
				framerates.Sort();
				// After the ascending sort this reverses the list, unless all entries are equal,
				// so the highest rate is tried first.
				if (framerates[0] < framerates[framerates.Count - 1])
				{
					framerates.Reverse();
				}

				for (int i = 0; i < framerates.Count(); ++i)
				{
					float framerate = framerates[i];
					if (width * height * bitsPerPixel * framerate / 1024f / 1024f <= 2048f)
					{
						return (framerate.ToString());
					}
				}
			}
			catch { }

			return Device.Framerates.ToList()[0];
		}

		public string GetAutoFramerate()
		{
			return GetAutoFramerate(VideoFormat);
		}

		public string GetAutoFramerate(ImageSource.VideoFormat videoformat)
		{
			return GetAutoFramerate(videoformat.Width, videoformat.Height, videoformat.BitsPerPixel);
		}

		/// <summary>
		/// Writes to the same per-device file LoadDeviceState reads. Failures are only logged.
		/// </summary>
		public void SaveDeviceState()
		{
			try
			{
				Device.SaveDeviceState(Path.Combine(ProgramPath, Device.ToString() + "_" + Device.SerialNumber + ".xml"));
			}
			catch (IOException ex)
			{
				Util.Log.WriteException(ex);
			}
			catch (Exception ex)
			{
				Util.Log.WriteException(ex);
			}
		}

		/// <summary>
		/// Passing the current device's name returns without raising any event. Otherwise
		/// DeviceChange fires before the old device is stopped, saved and disposed. The new device
		/// is then constructed, and DeviceChanged follows. A throwing constructor leaves Device
		/// null after DeviceChange.
		/// </summary>
		public void SetDevice( string name )
		{
			if (Device != null)
			{
				if (Device.Name == name)
					return;

				OnDeviceChange();

				if (Device.DeviceValid)
				{
					if(Device.LiveVideoRunning)
						Device.Stop();
					SaveDeviceState();
				}
				Device.Dispose();
				Device = null;
			}
            else
            {
                OnDeviceChange();
            }

            Device = new ImageSource.VideoCaptureDevice(name);

            this.OnDeviceChanged();

		}

		protected void OnDeviceChange()
		{
			if (DeviceChange != null)
			{
				DeviceChange(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Hands the new image source to the filter list only for a valid device, before listeners
		/// are notified.
		/// </summary>
		protected void OnDeviceChanged()
		{
            if (Device != null && Device.DeviceValid)
            {
                FilterList.SetNewImageSource(Device.Source);
            }

			if (DeviceChanged != null)
			{
				DeviceChanged(this, EventArgs.Empty);
			}
		}

		private static string _applicationName = "AlleRia";

		/// <summary>
		/// Computed once and cached in a static field. The first command-line argument after the
		/// executable names a subfolder of ApplicationData; without it the application name is
		/// used. The folder is created if missing.
		/// </summary>
		public string ProgramPath
		{
			get
			{
				if (_programPath == string.Empty)
				{
					string[] args = System.Environment.GetCommandLineArgs();
					if (args.Length > 1)
					{
						_programPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), args[1]);
					}
					else
					{
						_programPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), ApplicationName);
					}

					if (!Directory.Exists(_programPath))
						Directory.CreateDirectory(_programPath);
				}
				return _programPath;
			}
		}

		/// <summary>
		/// Computed once and cached, as a temp subfolder under the application name, created if
		/// missing.
		/// </summary>
		public string TempPath
		{
			get
			{
				if (_tempPath == string.Empty)
				{
					_tempPath = Path.Combine(Path.GetTempPath(), ApplicationName + "\\temp");
					if (!Directory.Exists(_tempPath))
						Directory.CreateDirectory(_tempPath);
				}
				return _tempPath;
			}
		}

        private static string _configFilename = "config.xml";

		private static string _programPath = string.Empty;
		private static string _tempPath = string.Empty;

		/// <summary>
		/// sequence.xml is accepted only with version "1.3". Otherwise new settings are built with
		/// index, timestamp and measure attributes, each initialised. For config.xml, fields are
		/// copied in order, so a failure partway through keeps the fields already assigned.
		/// SetLanguage throws on a null language.
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				this.SequenceSettings = (SequenceSettings)(Util.Serialization.DeserializeFromXML(typeof(SequenceSettings), Path.Combine(ProgramPath, "sequence.xml")));
				if (this.SequenceSettings.Version != "1.3")
				{
					throw new Exception("Invalid sequence settings file version.");
				}
			}
			catch (Exception ex)
			{
				Util.Log.WriteLine("Error in Model::LoadConfiguration(): Faield to load sequence.xml... ");
				Util.Log.WriteException(ex);

				this.SequenceSettings = new SequenceSettings();
				this.SequenceSettings.Version = "1.3";

				SequenceSettingsIndexAttribute index_attr = new SequenceSettingsIndexAttribute();
				index_attr.Init();
				this.SequenceSettings.Attributes.Add( index_attr );
				SequenceSettingsTimeStampAttribute timestamp_attr = new SequenceSettingsTimeStampAttribute();
				timestamp_attr.Init();
				this.SequenceSettings.Attributes.Add( timestamp_attr );
				SequenceSettingsMeasureAttribute measure_attr = new SequenceSettingsMeasureAttribute();
				measure_attr.Init();
				this.SequenceSettings.Attributes.Add( measure_attr );
			}

            this.ImageTransform = new Transform();
            try
            {
                // If config.xml is missing or unreadable, ImageTransform keeps the default above
                // (no rotation, no flips).
                AppConfig settings = (AppConfig)(Util.Serialization.DeserializeFromXML(typeof(AppConfig), Path.Combine(ProgramPath, _configFilename)));
                this.DeviceName = settings.DeviceName;
                this.ImageTransform = new Transform();
                this.ImageTransform.Angle = settings.LiveViewAngle;
                this.ImageTransform.VFlip = settings.LiveViewVFlip;
                this.ImageTransform.HFlip = settings.LiveViewHFlip;
                this.FormPositionSize = settings.FormPositionSize;
                this.Maximized = settings.Maximized;
                this.WdrEnabled = settings.WDREnaled;
                this.SetLanguage(settings.Language);
            }
            catch(Exception ex)
            {
                Util.Log.WriteLine("Error in Model::LoadConfiguration(): Faield to load config file...");
                Util.Log.WriteException(ex);
            }
		}

        public System.Drawing.Rectangle FormPositionSize { get; set; }

		public bool Maximized { get; set; }
        
        /// <summary>
        /// Writing sequence.xml is outside the try, so its failure reaches Close. config.xml is
        /// written only for a device with a non-empty UniqueName, and its errors are swallowed.
        /// </summary>
        private void SaveConfiguration()
		{
			Util.Serialization.SerializeToXML(this.SequenceSettings.GetType(), this.SequenceSettings, Path.Combine(ProgramPath, "sequence.xml"));

            // 設定ファイルをシリアライズして保存する
            try
            {
                if (Device != null && !string.IsNullOrEmpty(Device.UniqueName))
                {
                    AppConfig settings = new AppConfig();
                    // The unique name is stored here, so DeviceName holds a unique name after
                    // loading.
                    settings.DeviceName = this.Device.UniqueName;
                    settings.LiveViewAngle = (int)this.ImageTransform.Angle;
                    settings.LiveViewHFlip = this.ImageTransform.HFlip;
                    settings.LiveViewVFlip = this.ImageTransform.VFlip;
                    settings.FormPositionSize = this.FormPositionSize;
                    settings.Maximized = this.Maximized;
                    settings.WDREnaled = this.WdrEnabled;
                    settings.Language = this.SelectedLanguage;
                    Util.Serialization.SerializeToXML(settings.GetType(), settings, Path.Combine(ProgramPath, _configFilename));
                }
            }
            catch { }
		}
    }

    /// <summary>
    /// Thrown by InitDevice when no valid device could be opened.
    /// </summary>
    public class NoDeviceException : Exception
    {
        public NoDeviceException() : base() { }

    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorID ID { get; private set; }
        /// <summary>
        /// A public field rather than a property. For snap failures it holds the task's
        /// AggregateException.
        /// </summary>
        public Exception Exception;

        public ErrorEventArgs(ErrorID id, Exception ex)
        {
            ID = id;
            Exception = ex;
        }
    }
}
