/*
 * Records the camera's live view into an AVI file, driven by ribbon menu buttons. While recording
 * and not paused, each live-view overlay event takes the transformed image and hands it to an
 * AviThread, which writes frames to the AviWriter file on its own thread. StartAvi creates the
 * file from the device's current size and frame rate and then starts the thread. StopAvi stops the
 * thread before disposing the file. The codec comes from a menu list, and its settings are kept in
 * a per-codec .dat file in the program folder. The _isRunning and _isPaused flags are shared
 * between the UI handlers and the overlay event.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using PluginInterface;
using Util;

namespace PluginAviCapture
{
    [PluginExport(10)]
    public class PluginAviCaptureFactory : PluginFactory<PluginAviCapture>
    {
        /// <summary>
        /// The string passed to the base constructor is the plugin's name; the factory itself adds
        /// nothing else.
        /// </summary>
        public PluginAviCaptureFactory() : base("Avi Capture")
        { }
    }

    public class PluginAviCapture : Plugin
    {
        /// <summary>
        /// A flat set of recording options. Index is a string here, while RecordingSettings holds
        /// it as an int.
        /// </summary>
        public class Settings
        {
            public string ContainerType
            {
                get; set;
            }
            public string Codec
            {
                get; set;
            }

            public bool Uncompressed
            { get; set; }

            public bool Unspecified
            { get; set; }

            public bool AutomatedFilenameEnabled
            { get; set; }

            public string TargetDirectory
            { get; set; }

            public string FilenamePrefix
            { get; set; }

            public bool IndexEnabled
            { get; set; }

            public string Index
            { get; set; }

            public bool TimeStampEnabled
            { get; set; }

            public int TimeStampMode
            { get; set; }

            public string VideoFileName
            { get; set; }

            public bool StopAfterTimeEnabled
            { get; set; }

            public string StopAfterTime
            { get; set; }

            public bool StopAfterFrameNumberEnabled
            { get; set; }

            public int StopAfterFrameNumber
            { get; set; }

            public bool CaptureOneOutOfEnabled
            { get; set; }

            public int CaptureOneOutOf
            { get; set; }

            /// <summary>
            /// Copies all eighteen properties from settings, one by one. A property added to the
            /// class must also be added here, or it will not be copied.
            /// </summary>
            public void Override(Settings settings)
            {
                ContainerType = settings.ContainerType;
                Codec = settings.Codec;
                Uncompressed = settings.Uncompressed;
                Unspecified = settings.Unspecified;
                AutomatedFilenameEnabled = settings.AutomatedFilenameEnabled;
                TargetDirectory = settings.TargetDirectory;
                FilenamePrefix = settings.FilenamePrefix;
                IndexEnabled = settings.IndexEnabled;
                Index = settings.Index;
                TimeStampEnabled = settings.TimeStampEnabled;
                TimeStampMode = settings.TimeStampMode;
                VideoFileName = settings.VideoFileName;
                StopAfterTime = settings.StopAfterTime;
                StopAfterTimeEnabled = settings.StopAfterTimeEnabled;
                StopAfterFrameNumber = settings.StopAfterFrameNumber;
                StopAfterFrameNumberEnabled = settings.StopAfterFrameNumberEnabled;
                CaptureOneOutOfEnabled = settings.CaptureOneOutOfEnabled;
                CaptureOneOutOf = settings.CaptureOneOutOf;
            }
        }

        /// <summary>
        /// Static, so every instance shares these names. InitializeComponent replaces them with
        /// localized texts before any menu is built, and RibbonUiEnabled depends on MENU.Tab
        /// matching the tab the buttons were added under.
        /// </summary>
        private struct MENU
        {
            public static string Tab = "Avi Capture";
            public static string Group = "Control";

            public static string Codec = "Codec";
            public static string Dialog = "Dialog";
            public static string Info = "Info";
        }

        private void _cmdRecordingSettings_Click(object sender, EventArgs e)
        {
            // The dialog starts from RecordingSettings defaults each time, not from the current
            // _filename or codec.
            var dlg = new RecordingSettingsDialog(this, new RecordingSettings());
            dlg.ShowDialog();
            // The dialog's file and codec become the ones recorded with; the codec list calls SetCodec.
            if (dlg.DialogResult == DialogResult.OK)
            {
                _filename = dlg.Settings.VideoFileName;
                _lstCodecs.SelectedItem = dlg.Settings.Codec;
                UpdateInfo();
            }
        }

        /// <summary>
        /// Set by the UI handlers and read by Context_LiveViewRenderOverlay for every live frame.
        /// </summary>
        private volatile bool _isRunning = false;
        private string _filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "video0.avi");
        private volatile bool _isPaused = false;

        /// <summary>
        /// Owned here: created in StartAvi and disposed in StopAvi, CleanUp or the next StartAvi.
        /// </summary>
        private AviWriter.AviFile _aviFile;
        private AviWriter.AviCodec _currentCodec;
        /// <summary>
        /// A new AviThread is made for each recording, so no queue or buffer carries over from the
        /// last one.
        /// </summary>
        private AviThread _thread;

        IMenuButton _cmdStart;
        IMenuButton _cmdPause;
        IMenuButton _cmdStop;
        IMenuButton _cmdCodecProperties;
        IMenuListButton _lstCodecs;
        IMenuButton _cmdFilename;
        IMenuLabel _lblFilename;
        IMenuLabel _lblCodecName;

        public PluginAviCapture(IPluginContext ctx) : base(ctx)
        {
            InitializeComponent();
        }

        private Stopwatch sw = new Stopwatch();

        /// <summary>
        /// The ribbon stays disabled until Context_DeviceChanged sees a valid device.
        /// </summary>
        public override void OnLoad()
        {
            Context.DeviceChange += Context_DeviceChange;
            Context.DeviceChanged += Context_DeviceChanged;
            Context.LiveViewRenderOverlay += Context_LiveViewRenderOverlay;

            RibbonUiEnabled = false;
            UpdateInfo();
        }

        private void Context_LiveViewRenderOverlay(object sender, RenderOverlayEventArgs e)
        {
            BRARERIX.Helper.InStackProfiler.StartSection("AviPlugin::Context_LiveViewRenderOverlay");

            try
            {
                // Frames are queued only between StartAvi and StopAvi and while not paused, so a
                // paused recording simply has no frames for that span.
                if (_isRunning && !_isPaused)
                {
                    var newImg = Context.GetTransformedImage();
                    if (newImg != null)
                    {
                        BRARERIX.Helper.InStackProfiler.StartSection("AviPlugin::AddFrame");
                        // AviThread copies the image into a recycled bitmap or clones it. It drops
                        // the frame when more than ten are already waiting.
                        _thread.AddFrame(newImg);
                        BRARERIX.Helper.InStackProfiler.EndSection();
                    }
                }
            }
            catch
            {}

            BRARERIX.Helper.InStackProfiler.EndSection();

        }

        public override bool HasOverlay
        {
            get
            {
                // Returning false makes AviThread.TrySaveFrame skip this plugin when it draws
                // plugin overlays onto recorded frames.
                return false;
            }
        }

        public override void RenderOverlay(Bitmap image)
        {
            
        }

        public override void OnClose()
        {
            try
            {
                // StopAvi runs first, so queued frames are written and the file is closed before
                // CleanUp disposes the codec it was written with.
                StopAvi();
                CleanUp();
            }
            catch (Exception e)
            {
                Log.WriteException(e);
            }
        }

        public override void SetLanguage(string lang)
        {
            // The instance name must match the prefix of the resource fields in the resource file.
            Util.LocalizationManager.Resource = Localization.ResourceManager;
            Util.LocalizationManager.UpdateFields(GetType().Name, this);
            // The labels are built from localized strings, so they are rebuilt after the resources
            // change.
            UpdateInfo();
        }
        
        void Context_DeviceChange(object sender, EventArgs e)
        {
            // Raised before the device changes. A running capture is closed so the file is not
            // written with frames from another device.
            if (_isRunning)
            {
                MessageBox.Show(Context.MainForm, Localization.Strings_CaptureIsRunning, "IC Measure", MessageBoxButtons.OK);
                StopAvi();
            }
        }

        private void Context_DeviceChanged(object sender, EventArgs e)
        {
            if (Context.Device != null && Context.Device.DeviceValid)
            {
                RibbonUiEnabled = true;
                
                // Recording is stopped when the device is lost and the tab disabled, and the tab
                // is enabled again when live video starts.
                Context.Device.PropertyBeforeChange += Device_PropertyBeforeChange;

                Context.Device.LiveStarted += (s, ee) =>
                {
                    RibbonUiEnabled = true;
                };

                Context.Device.DeviceLost += (s, ee) =>
                {
                    StopAvi();
                    RibbonUiEnabled = false;
                };
            }
            else
            {
                RibbonUiEnabled = false;
            }

        }

        void _cmdStop_Click(object sender, EventArgs e)
        {
            StopAvi();
        }

        void _cmdPause_Click(object sender, EventArgs e)
        {
            PauseAvi();
        }
        
        void _cmdStart_Click(object sender, EventArgs e)
        {
            StartAvi();
        }

        void _lstCodecs_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = _lstCodecs.SelectedItem.ToString();
            SetCodec(item);
        }

        /// <summary>
        /// Builds the codec by name, enables its properties button if it has a dialog, loads its
        /// saved settings and refreshes the labels. Any exception is swallowed. If the constructor
        /// throws, the previous codec is returned and kept; if a later step throws, the new one is.
        /// </summary>
        public AviWriter.AviCodec SetCodec(string name)
        {
            try
            {
                _currentCodec = new AviWriter.AviCodec(name);

                _cmdCodecProperties.Enabled = _currentCodec.HasDialog;
                LoadCodec();
                UpdateInfo();
            }
            catch
            {
            }

            return _currentCodec;
        }

        private void UpdateGui()
        {
            // Everything that shapes the file (codec, its properties, file name) is locked while
            // recording. Pause does not change any enabled state.
            _cmdStart.Enabled = !_isRunning;
            _cmdStop.Enabled = _isRunning;
            _cmdPause.Enabled = _isRunning;

            _cmdCodecProperties.Enabled = !_isRunning && _currentCodec != null && _currentCodec.HasDialog;
            _cmdFilename.Enabled = !_isRunning;
            _lstCodecs.Enabled = !_isRunning;

        }
        
        void _cmdCodecProperties_Click(object sender, EventArgs e)
        {
            ShowCodecDialog(_currentCodec);
        }

        public void ShowCodecDialog(AviWriter.AviCodec codec)
        {
            if (codec != null)
            {

                // The handle is read first. The dialog then runs on a new thread started from the
                // UI thread, with the main window as owner, so this method returns at once.
                // SaveCodec runs on that thread only when ShowDialog returns true.
                IntPtr hwnd = Context.MainForm.Handle;
                Context.MainForm.Invoke((MethodInvoker)(() =>
                {
                    Thread t = new Thread(() =>
                    {
                        if (codec.ShowDialog(hwnd))
                            SaveCodec();
                    });

                    t.Start();
                }));
            }
        }

        void _cmdFilename_Click(object sender, EventArgs e)
        {
            // _filename changes only if the user confirms the dialog.
            OnSelectFilename(ref _filename);
            UpdateInfo();
        }

        void Device_PropertyBeforeChange(object sender, ImageSource.PropertyUpdateEventArgs e)
        {
            if (_isRunning)
            {
                switch (e.PropertyID)
                {
                    // Only these two are guarded, since the open file was created with the size
                    // and frame rate read in StartAvi. Answering Yes stops recording before the
                    // change; No cancels the change.
                    case ImageSource.PropertyID.Framerate:
                    case ImageSource.PropertyID.VideoFormat:

                        var property = Context.Device.Properties.FirstOrDefault(ee => ee.ID == e.PropertyID);
                        var result = MessageBox.Show(Context.MainForm, string.Format(Localization.Strings_CaptureIsRunning2, property.Name), "IC Measure", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            StopAvi();
                        }
                        else
                        {
                            e.Cancel = true; // cancel the change
                        }
                        break;
                }
            }
        }

        public void SaveCodec()
        {
            try
            {
                // The codec name becomes a file name; '/' is replaced because it would split the
                // path. For example "A/B" maps to ProgramPath\A_B.dat. LoadCodec builds the same
                // path.
                string name = _currentCodec.Name.Replace('/', '_');
                string path = System.IO.Path.Combine(Context.ProgramPath, name + ".dat");
                _currentCodec.Save(path);

            }
            catch
            {
                ShowError(Localization.Strings_FailedToStoreCodec);
            }
        }

        public void LoadCodec()
        {
            try
            {
                string name = _currentCodec.Name.Replace('/', '_');
                string path = System.IO.Path.Combine(Context.ProgramPath, name + ".dat");
                // With no saved file, the codec keeps whatever settings it was created with.
                if (File.Exists(path))
                {
                    _currentCodec.Load(path);
                }

            }
            catch
            {
                ShowError(Localization.Strings_FailedToLoadCodec);
            }
        }
        
        private void ShowError(string str)
        {
            MessageBox.Show(
                Context.MainForm, str, "IC Measure", MessageBoxButtons.OK);
        }

        private void UpdateInfo()
        {
            _lblFilename.Text = Localization.Strings_Filename + "\n" + _filename;

            // SelectedIndex is negative when the list is empty or nothing is chosen.
            if (_lstCodecs.SelectedIndex >= 0)
            {
                _lblCodecName.Text = Localization.Strings_Codec + ":\n" + _lstCodecs.SelectedItem.ToString();
            }
            else
            {
                _lblCodecName.Text = Localization.Strings_Codec + ":\nNo codec selected";
            }
        }

        /// <summary>
        /// Write-only; it enables or disables the whole tab, not single buttons.
        /// </summary>
        bool RibbonUiEnabled
        {
            set
            {
                Context.SetMenuEnabled(MENU.Tab, value);
            }
        }

        void StartAvi()
        {
            if (_isRunning) { return; }

            if (File.Exists(_filename))
            {
                string info = string.Format(Localization.Strings_FileExist, _filename);
                // Answering No aborts the start. Yes lets AviFile open the existing path.
                var result = MessageBox.Show(Context.MainForm, info, "IC Measure", MessageBoxButtons.YesNo);

                if (result == DialogResult.No)
                    return;
            }

            try
            {
                int w = Context.Device.VideoFormatCurrent.Width;
                int h = Context.Device.VideoFormatCurrent.Height;
                var fps = Convert.ToSingle(Context.Device.Framerate);
                // Framerate is text. Replacing a comma makes "29,97" parse as 29.97 under the
                // invariant culture.
                float frameRate = float.Parse(Context.Device.Framerate.Replace(",", "."), CultureInfo.InvariantCulture.NumberFormat);

                if (_aviFile != null)
                {
                    _aviFile.Dispose();
                    _aviFile = null;
                }

                _aviFile = new AviWriter.AviFile(_filename, _currentCodec, w, h, frameRate);
                _thread = new AviThread();
                _thread.Start(_aviFile);
                // Set only after the thread is started, so the overlay handler never calls
                // AddFrame on an unstarted AviThread. Any failure above leaves _isRunning false
                // and shows an error.
                _isRunning = true;

                UpdateGui();
            }
            catch
            {
                ShowError(Localization.Strings_FailedToStart);
            }
        }

        void StopAvi()
        {
            if (!_isRunning) { return; }

            // Cleared first, so the overlay handler stops queuing frames before the thread is told
            // to stop.
            _isRunning = false;
            // Stopping while paused must not leave the next recording paused (it would stay empty).
            _isPaused = false;
            _cmdPause.Checked = false;

            if (_thread != null)
            {
                // Stop returns only after the worker has written the remaining queued frames, so
                // it must come before the file is disposed.
                _thread.Stop();
            }

            if (_aviFile != null)
            {
                _aviFile.Dispose();
                _aviFile = null;
            }

            UpdateGui();
        }

        void PauseAvi()
        {
            if (!_isRunning) { return; }
            // A toggle; the pause button's own check state shows it through AutoCheckOnClick.
            _isPaused = !_isPaused;
            UpdateGui();
        }

        /// <summary>
        /// Writes filename only on OK and returns the dialog result either way. The dialog always
        /// opens in the Documents folder, not in the current file's folder.
        /// </summary>
        public DialogResult OnSelectFilename(ref string filename)
        {
            // Create a save file dialog
            var saveVidFile = new SaveFileDialog();

            // Configure dialog
            saveVidFile.DefaultExt = "avi";
            saveVidFile.Filter = "AVI (*.avi)|*.avi";
            saveVidFile.AddExtension = true;
            saveVidFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            saveVidFile.RestoreDirectory = true;
            saveVidFile.Title = Localization.Strings_SelectFile;

            // Show dialog and process result
            DialogResult result = saveVidFile.ShowDialog();

            if (result == DialogResult.OK)
            {
                filename = saveVidFile.FileName;
            }
            saveVidFile.Dispose();

            return result;
        }

        /// <summary>
        /// The null checks make repeated calls harmless. Only the file and codec are disposed here.
        /// </summary>
        void CleanUp()
        {
            if (_aviFile != null)
            {
                _aviFile.Dispose();
                _aviFile = null;
            }

            if (_currentCodec != null)
            {
                _currentCodec.Dispose();
                _currentCodec = null;
            }
        }

        /// <summary>
        /// Builds the tab after replacing the MENU names with localized texts. The codec list
        /// leaves out the first three entries of AvailableCodecs. Its handler is attached before
        /// SelectedIndex = 0, so that first selection goes through SetCodec; an empty list stays
        /// disabled and _currentCodec stays null. Any exception is logged, and the menus after the
        /// failing step are not built.
        /// </summary>
        void InitializeComponent()
        {
            // ugly fix for language changes
            MENU.Tab = Localization.Strings_Tab;
            MENU.Group = Localization.Strings_Group;

            MENU.Codec = Localization.Strings_Codec;
            MENU.Dialog = Localization.Strings_Dialog;
            MENU.Info = Localization.Strings_Info;

            try
            {
                _cmdStart = Context.AddMenuButton(MENU.Tab, MENU.Group, "Start");
                _cmdStart.Image = new Bitmap(GetType(), "images.start.png");
                _cmdStart.Click += _cmdStart_Click;

                _cmdPause = Context.AddMenuButton(MENU.Tab, MENU.Group, "Pause");
                _cmdPause.Image = new Bitmap(GetType(), "images.pause.png");
                _cmdPause.Click += _cmdPause_Click;
                _cmdPause.AutoCheckOnClick = true;

                _cmdStop = Context.AddMenuButton(MENU.Tab, MENU.Group, "Stop");
                _cmdStop.Image = new Bitmap(GetType(), "images.stop.png");
                _cmdStop.Click += _cmdStop_Click;
                _cmdStop.Enabled = false;
                _cmdPause.Enabled = false;
                _cmdStart.Enabled = true;

                _cmdCodecProperties = Context.AddMenuButton(MENU.Tab, MENU.Codec, "Properties");
                _cmdCodecProperties.Image = new Bitmap(GetType(), "images.Settings.png");
                _cmdCodecProperties.Click += _cmdCodecProperties_Click;

                _cmdFilename = Context.AddMenuButton(MENU.Tab, MENU.Codec, "Filename");
                _cmdFilename.Image = new Bitmap(GetType(), "images.filename.png");
                _cmdFilename.Click += _cmdFilename_Click;
                Context.AddMenuButton(MENU.Tab, MENU.Dialog, "RecordingSettings").Click += _cmdRecordingSettings_Click;

                _lblFilename = Context.AddMenuLabel(MENU.Tab, MENU.Info, "lblFilename");
                _lblCodecName = Context.AddMenuLabel(MENU.Tab, MENU.Info, "lblCodecName");

                _lstCodecs = Context.AddMenuButtonList(MENU.Tab, MENU.Codec, "Codec");
                _lstCodecs.Image = new Bitmap(GetType(), "images.codec.png");

                var container = Context.AddMenuContainer(MENU.Tab, MENU.Info, "infoContainer");
                if (container != null)
                {
                    container.VerticalLayout = true;
                    container.CenterAlignmentEnabled = true;
                    container.AddItem(_lblFilename);
                    container.AddItem(_lblCodecName);
                }

                var list = AviWriter.AviCodec.AvailableCodecs.Skip(3);
                _lstCodecs.Items.AddRange(list.ToArray());
                
                _lstCodecs.SelectedIndexChanged += _lstCodecs_SelectedIndexChanged;
                if (_lstCodecs.Items.Count > 0)
                {
                    _lstCodecs.SelectedIndex = 0;
                }
                else
                {
                    _lstCodecs.Enabled = false;
                }


            }
            catch (Exception e)
            {
                Log.WriteException(e);
            }
        }

        
    }
}
