/*
 * Connects the capture main window to its model and the current camera device. It reacts to view
 * commands, opens and reconfigures devices, builds the ribbon lists and property menus, and routes
 * each frame through the filter pipeline. Device events such as frames, property changes, live
 * start and stop, and device loss arrive through handlers subscribed in UpdateDevice. Mouse and
 * keyboard input is forwarded to plugins through one lazily created PluginContext. Frame handling
 * and format changes share a volatile flag and a ManualResetEventSlim: ImageReadyWaitAndBlock
 * closes the gate and waits until no frame is mid-processing, and ImageReadyResume opens it again.
 */
using ICCapture.Net.Filter;
using ImageSource;
using PluginInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using BRARERIX.Helper;
using BRARERIX.Ui;
using Util;

namespace ICCapture.Net
{
    /// <summary>
    /// Controller class for the ICCaptor MainForm.
    /// </summary>
    internal class MainViewController : IMainViewController, IMessageFilter
    {
        public const bool NEW_PROPERTY_DIALOG = true;
        /// <summary>
        /// Created by UpdateWdrMenu only when the device has a WDR property, so it stays null
        /// otherwise; SetWDRButtonChecked checks for that.
        /// </summary>
        private IMenuButton _wdrButton;
        /// <summary>
        /// Latest video format list from UpdateVideoformatMenu. Its items are size strings such as
        /// 1920x1080, and GPUEnabled and Device_PropertyChanged read its selection to reapply the
        /// format.
        /// </summary>
        private IMenuListButton _cmdVideoformat;
        /// <summary>
        /// Latest framerate list from UpdateFramerateMenu, read by UpdateSelectedFramerate.
        /// </summary>
        private IMenuListButton _cmdFramerates;
        /// <summary>
        /// Auto Focus ribbon button; its checked state mirrors _onFocusAtPoint and is cleared again
        /// by OnMouseClick and PreFilterMessage.
        /// </summary>
        private DevComponents.DotNetBar.ButtonItem _focusButton;
        /// <summary>
        /// Signalled whenever no frame is inside Device_ImageReady and reset while one is
        /// processed, so waiting on it in ImageReadyWaitAndBlock or Device_LiveStop returns only
        /// between frames.
        /// </summary>
        ManualResetEventSlim _waitHandle = new ManualResetEventSlim();
        /// <summary>
        /// Each accepted calibration in OnInvalidWhiteImage replaces the previous reference.
        /// </summary>
        System.Threading.Timer _craSwitchTimer;
        /// <summary>
        /// Returned by GetLastPixel; starts as red.
        /// </summary>
        Color _lastPixelColor = Color.Red;
        Point _lastMousePoint = new Point(0, 0);
        /// <summary>
        /// Pixel formats in priority order: GetAutoPixformat takes the first entry found in any
        /// device format string, so Y16 wins over Y800, and Y800 wins over MJPG and the RGB and YUV
        /// formats.
        /// </summary>
        string[] _colorFormats = new string[] {
            "Y16",
            "Y800",
            "MJPG",
            "RGB64",
            "RGB32",
            "RGB24",
            "YUY2",
            "Y411"
        };
        /// <summary>
        /// Created on first read of the PluginContext property.
        /// </summary>
        private PluginContext _pluginContext;
        /// <summary>
        /// Gate for Device_ImageReady: frames arriving while it is false are dropped without
        /// touching _waitHandle. Volatile so writes from the UI side are seen by the frame handler
        /// without locking.
        /// </summary>
        volatile bool _liveVideoIsRunning;
        /// <summary>
        /// Backing field for GPUEnabled; when false, Y16 and Y800 formats run the pipeline on the
        /// CPU.
        /// </summary>
        bool _GPUEnabled = true;
        /// <summary>
        /// Mirrors the device's 16-bit tone mapping switch; when false, GetAutoPixformat prefers
        /// Y800 over Y16.
        /// </summary>
        bool _16bitIsEnabled = true;
        /// <summary>
        /// Set to the last constructed controller; OnInvalidWhiteImage reads the device through it.
        /// </summary>
        static public MainViewController Instance { get; private set; }
        /// <summary>
        /// When false, UpdatePropertiesMenu returns at once and leaves the property ribbon groups
        /// as they are.
        /// </summary>
        public bool PropertyMenuControlsEnabled { get; set; } = true;
        /// <summary>
        /// Subscribes to model events, restores the window bounds, hooks cursor feedback for point
        /// focus and registers as an application message filter, so PreFilterMessage sees clicks on
        /// every window.
        /// </summary>
        public MainViewController(IMainView view, MainViewModel model)
        {
            Instance = this;

            this.View = view;
            this.Model = model;
            this.Model.DeviceListChanged += Model_DeviceListChanged;
            this.Model.DeviceChange += Model_DeviceChange;
            this.Model.DeviceChanged += Model_DeviceChanged;
            this.Model.ImageSequenceSnap += Model_ImageSequenceSnap;
            this.Model.Error += Model_Error;

            this._waitHandle.Set(); // Let image events pass through first time

            this.RestorePositionSize();
            // While point focus is armed, entering the live view shows a cross cursor; leaving it
            // always restores the default cursor.
            this.View.LiveView.MouseEnter += (s, e) =>
            {
                if (this._onFocusAtPoint)
                {
                    ((Form)this.View).Cursor = Cursors.Cross;
                }
            };
            this.View.LiveView.MouseLeave += (s, e) =>
            {
                ((Form)this.View).Cursor = Cursors.Default;
            };
            // Registration lets PreFilterMessage inspect left-button messages for all windows of
            // the application before they are dispatched.
            Application.AddMessageFilter(this);
        }

        /// <summary>
        /// True only when a device object exists and reports itself valid; most menu builders and
        /// handlers check it before touching the device.
        /// </summary>
        private bool DeviceValid { get { return this.Model.Device != null && this.Model.Device.DeviceValid; } }

        /// <summary>
        /// Toggles pause only while live video runs; with no valid device or with live stopped it
        /// does nothing.
        /// </summary>
        public void OnLivePause()
        {
            if (DeviceValid)
            {
                if (this.Model.Device.LiveVideoRunning)
                {
                    this.Model.Device.Pause = !this.Model.Device.Pause;
                }
            }
        }
        public MainViewModel Model { get; private set; }

        public IMainView View { get; private set; }

        private void RestorePositionSize()
        {
            var f = (Form)View;

            // A maximized window returns early, so the saved normal bounds are not applied at
            // startup.
            if (Model.Maximized)
            {
                f.WindowState = FormWindowState.Maximized;
                return;
            }

            // Any partial overlap with a screen's working area counts. Example: bounds saved at x
            // = 3000 on a second monitor that is now gone, with a single 1920-wide screen, overlap
            // nothing, so the window opens at (0,0) with its minimum size.
            var anyScreenContainsPoint = Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(Model.FormPositionSize));

            if (anyScreenContainsPoint)
            {
                f.StartPosition = FormStartPosition.Manual;
                f.Location = Model.FormPositionSize.Location;
                f.Size = Model.FormPositionSize.Size;
                f.WindowState = FormWindowState.Normal;
            }
            else
            {
                f.StartPosition = FormStartPosition.Manual;
                f.Location = new Point(0, 0);
                f.Size = f.MinimumSize;
                f.WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Asks for a restart; on Yes the language is saved, this form closes and a new instance of
        /// the executable is launched. On No nothing changes.
        /// </summary>
        public void OnSetLanguage(CultureInfo cultureInfo)
        {
            if (View.ShowLangRestartDialog() == DialogResult.Yes)
            {
                Model.SetLanguage(cultureInfo);
                (View as Form).Close();
                Process.Start(Application.ExecutablePath);
            }
        }

        /// <summary>
        /// Created from the view and model on first read; all plugin event forwarding below goes
        /// through this one instance.
        /// </summary>
        public PluginContext PluginContext
        {
            get
            {
                if (this._pluginContext == null)
                    this._pluginContext = new PluginContext(View, Model);
                return this._pluginContext;
            }
        }

        public void OnShowHelp()
        {
            // A missing help file gets its own message; any other failure shows a generic error
            // and is written to the console.
            try
            {
                Model.ShowHelp();
            }
            catch (FileNotFoundException)
            {
                View.ShowErrorMessage(Localization.String_NoHelpFile, MainViewModel.ApplicationName, MessageBoxButtons.OK);
            }
            catch (Exception e)
            {
                View.ShowErrorMessage(Localization.String_UnknownError, MainViewModel.ApplicationName, MessageBoxButtons.OK);
                Console.WriteLine(e.ToString());
            }
        }

        public void OnFormLoad()
        {
            WinnFormsUtil.Init(View as Control);
            ((Form)View).Text = MainViewModel.ApplicationName;

            try
            {
                // Plugins are initialized only once per process, guarded by
                // PluginManager.Initialized; failures are logged and loading continues without
                // them.
                if (PluginManager.Initialized == false)
                {
                    PluginManager.Init(Model.SelectedLanguage);
                    PluginManager.OnLoad(this.PluginContext);
                }
            }
            catch (Exception e)
            {
                Log.WriteLine("Error in Plugin initialization.");
                Log.WriteException(e);
            }

            // GPU is the starting pipeline mode; SetVideoformatFromSize may switch to CPU later
            // for grayscale formats.
            FilterPipelineManager.Mode = FilterPipelineMode.GPU;
            View.SetLiveViewTransform((int)Model.ImageTransform.Angle, Model.ImageTransform.VFlip, Model.ImageTransform.HFlip);

            // Reopens the device used last time. Failures are ignored here because CheckDevice
            // below reports the missing device and offers the selection dialog.
            if (!string.IsNullOrEmpty(Model.DeviceName))
            {
                try
                {
                    UpdateDevice(Model.DeviceName);
                }
                catch
                {

                }
            }

            CheckDevice(true);

            UpdateDeviceList();

            ((Form)View).Refresh();
        }

        /// <summary>
        /// Does nothing when a valid device is open. Otherwise it shows on the live view whether no
        /// device is connected or devices exist but none is open; in the second case it can open
        /// the selection dialog, then refreshes the UI again after it closes.
        /// </summary>
        private void CheckDevice(bool showDialog)
        {
            if (Model.Device == null || !Model.Device.DeviceValid)
            {
                if (Model.DeviceList.Count == 0)
                {
                    UpdateUi();
                    View.OnLiveViewError(Localization.String_NoDeviceConnected);
                }
                else
                {
                    UpdateUi();
                    View.OnLiveViewError(Localization.String_NoDevice);
                    if (showDialog)
                        View.SelectDevice();
                    UpdateUi();
                }
            }
        }

        public void OnLocationChanged()
        {
            try
            {
                var f = (Form)View;
                // While minimized, Location and Size do not describe the normal window, so the
                // last normal bounds are kept.
                if (f.WindowState != FormWindowState.Minimized)
                {
                    Model.FormPositionSize = new Rectangle(f.Location.X, f.Location.Y, f.Size.Width, f.Size.Height);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same bounds capture as OnLocationChanged; together they keep Model.FormPositionSize
        /// current for the next start.
        /// </summary>
        public void OnSizeChanged()
        {
            try
            {
                var f = (Form)View;
                if (f.WindowState != FormWindowState.Minimized)
                {
                    Model.FormPositionSize = new Rectangle(f.Location.X, f.Location.Y, f.Size.Width, f.Size.Height);
                }
            }
            catch { }
        }

        /// <summary>
        /// Plugin teardown errors are ignored so that the window state is still saved and the model
        /// closed.
        /// </summary>
        public void OnFormClose()
        {
            try
            {
                PluginManager.DestroyInstances();
            }
            catch { }

            var f = (Form)View;
            if (f.WindowState != FormWindowState.Minimized)
            {
                Model.FormPositionSize = new Rectangle(f.Location.X, f.Location.Y, f.Size.Width, f.Size.Height);
            }
            // The maximized flag is stored apart from the bounds; RestorePositionSize checks it
            // first.
            Model.Maximized = f.WindowState == FormWindowState.Maximized;

            Model.Close();
        }

        /// <summary>
        /// Stores the language and passes it to plugins, without the restart prompt of the
        /// CultureInfo overload.
        /// </summary>
        public void OnSetLanguage(string lang)
        {
            Model.SelectedLanguage = lang;
            PluginManager.SetLanguage(lang);
        }

        /// <summary>
        /// The snap is requested before the save dialog opens, so capture and the user's file
        /// choice run side by side.
        /// </summary>
        public void OnSnapImage()
        {
            // This local handle holds back the save: the third callback waits on it, and it is set
            // only after the dialog returns and saveImage and filename hold the user's answer.
            ManualResetEventSlim waithandle = new ManualResetEventSlim();
            waithandle.Reset();
            bool saveImage = false;
            string filename = string.Empty;
            Model.SaveImageFromSnapTask(FilterPipelineManager.SnapImageAsync(),
                (img) => { if (saveImage) Model.SaveImage(img, filename, true); },
                () => waithandle.Wait());

            // On cancel saveImage stays false, so the save callback skips the image once released.
            if (View.ShowSaveImageDialog(ref filename) == DialogResult.OK)
            {
                saveImage = true;
            }
            waithandle.Set();
        }

        public void SaveToSequence()
        {
            this.Model.SnapImageSequence();
        }

        public void ShowSequenceTimerDialog()
        {
            View.ShowSequenceTimerDialog(this.Model.ImageSequenceProcess);
        }

        public void ShowSequenceSettingsDialog()
        {
            View.ShowImageImageSequenceSettings(this.Model.SequenceSettings);
        }

        /// <summary>
        /// Reselecting the device that is already open is ignored. Errors from opening the new one
        /// are swallowed, but CheckDevice runs in finally, so the user still sees the failure state
        /// and the selection dialog.
        /// </summary>
        public void OnDeviceChange(string name)
        {
            View.ResetProfiler();
            if (Model.Device != null)
            {
                if (Model.Device.UniqueName == name)
                    return;
            }

            try
            {
                UpdateDevice(name);
            }
            catch { }
            finally
            {
                CheckDevice(true);
            }
        }

        /// <summary>
        /// Stores the view's rotation and flip in the model, then lets plugins react.
        /// </summary>
        public void OnTransformChanged()
        {
            this.Model.ImageTransform = this.View.Transform;
            this.PluginContext.OnTransformChanged();
        }

        private Point MousePoint { get; set; }

        public void OnMouseMove(MouseEventArgs e)
        {
            this.PluginContext.OnMouseMove(e);
        }

        /// <summary>
        /// Plugins see the click first. If point focus is armed, any click on the live view disarms
        /// it, but only a left click starts autofocus at the clicked position.
        /// </summary>
        public void OnMouseClick(MouseEventArgs e)
        {
            this.PluginContext.OnMouseClick(e);
            if (_onFocusAtPoint)
            {
                _onFocusAtPoint = false;
                ((Form)this.View).Cursor = Cursors.Default;
                _focusButton.Checked = false;
                if (e.Button == MouseButtons.Left)
                {
                    StartAutoFocus(e.Location);
                }
            }
        }

        public void OnMouseDoubleClick(MouseEventArgs e)
        {
            this.PluginContext.OnMouseDoubleClick(e);
        }

        public void OnMouseDown(MouseEventArgs e)
        {
            this.PluginContext.OnMouseDown(e);
        }

        public void OnMouseUp(MouseEventArgs e)
        {
            this.PluginContext.OnMouseUp(e);
        }

        public void OnRenderOverlay(RenderOverlayEventArgs e)
        {
            this.PluginContext.OnRenderOverlay(e);
        }

        /// <summary>
        /// The sequence hotkey snaps into the image sequence, and the key is still forwarded to
        /// plugins.
        /// </summary>
        public void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Model.SequenceSettings.HotKey)
                this.SaveToSequence();
            this.PluginContext.OnKeyDown(e);
        }
        public void OnKeyUp(KeyEventArgs e)
        {
            this.PluginContext.OnKeyUp(e);
        }

        /// <summary>
        /// Closes the frame gate, then waits until any frame inside Device_ImageReady has finished
        /// before stopping the preview, so the view is not stopped mid-update.
        /// </summary>
        private void Device_LiveStop(object sender, EventArgs e)
        {
            this._liveVideoIsRunning = false;
            this._waitHandle.Wait();
            View.StopPreview();
            View.SnapButtonEnabled = false;
        }

        /// <summary>
        /// Opens the gate before starting the preview; frames arriving before this point are
        /// dropped.
        /// </summary>
        private void Device_LiveStart(object sender, EventArgs e)
        {
            this._liveVideoIsRunning = true;
            View.StartPreview();
            View.SnapButtonEnabled = true;
        }

        /// <summary>
        /// Refreshes the property dialog, applies side effects for specific properties, and finally
        /// forwards every change to AutoWDR and the filter pipeline.
        /// </summary>
        private void Device_PropertyChanged(object sender, PropertyUpdateEventArgs e)
        {
            // Binning, framerate, video format and video norm, which have their own ribbon lists,
            // plus the WDR white balance and one-push elements, are not pushed into the property
            // dialog; every other change refreshes its interface there.
            if (e.PropertyID != PropertyID.BinningSkipping &&
                e.PropertyID != PropertyID.Framerate &&
                e.PropertyID != PropertyID.VideoFormat &&
                e.PropertyID != PropertyID.VideoNorm &&
                !(e.PropertyID == PropertyID.WDR &&
                    (e.ElementID == PropertyElementID.WhiteBalanceRed ||
                        e.ElementID == PropertyElementID.WhiteBalanceGreen ||
                        e.ElementID == PropertyElementID.WhiteBalanceBlue ||
                        e.ElementID == PropertyElementID.OnePush)))
            {
                var p = Model.Device.FindInterface(e.PropertyID, e.ElementID, e.InterfaceID);
                View.UpdatePropertyDialog(p);
            }

            // Any change to the tone mapping value turns GPU processing on; the GPUEnabled setter
            // reapplies the current size, which also picks the pipeline mode.
            if (e.PropertyID == PropertyID.ToneMapping && e.ElementID == PropertyElementID.Value)
            {
                GPUEnabled = true;
            }
            else if (e.PropertyID == PropertyID.VideoFormat || e.PropertyID == PropertyID.Framerate)
            {
                View.ResetProfiler();
            }
            else if (e.PropertyID == PropertyID.DebugOverlay)
            {
                var overlaySwitch = Model.Device.FindInterface<SwitchInterface>(PropertyID.DebugOverlay, PropertyElementID.Value);
                if (overlaySwitch != null)
                {
                    View.DebugOverlayEnabled = overlaySwitch.Switch;
                }
            }
            else if (e.PropertyID == PropertyID.ToneMapping)
            {
                // Reached only for tone mapping elements other than Value, which the first branch
                // already caught; only the 16-bit switch is handled.
                if (e.ElementID == PropertyElementID.ToneMapping16Bit)
                {
                    var itf = Model.Device.FindInterface<SwitchInterface>(PropertyID.ToneMapping, PropertyElementID.ToneMapping16Bit);
                    if (itf != null)
                    {
                        // The 16-bit flag changes which pixel format GetAutoPixformat picks, so
                        // the selected size is reapplied; this needs the video format list to have
                        // a selection.
                        _16bitIsEnabled = itf.Switch;
                        SetVideoformatFromSize(_cmdVideoformat.SelectedItem.ToString());
                    }
                }
            }
            else if (e.PropertyID == PropertyID.ImageAverage)
            {
                // Looks the Stacking filter up by exact type; FindFilter throws if it is not among
                // the supported filters.
                Stacking stacking = FindFilter<Stacking>();
                if (e.ElementID == PropertyElementID.Stacking)
                {
                    var itf = Model.Device.FindInterface<SwitchInterface>(PropertyID.ImageAverage, PropertyElementID.Stacking);
                    if (itf != null)
                    {
                        stacking.StackingEnabled = itf.Switch;
                    }
                }
                else
                {
                    // Other image average elements read the list value: Disabled turns stacking
                    // off; otherwise the first word is matched against 0 to 32. Example: a value
                    // "16 frames" gives BufferCount 16. A first word outside that range leaves
                    // BufferCount unchanged but still enables stacking.
                    var itf = Model.Device.FindInterface<ListValueInterface>(PropertyID.ImageAverage, PropertyElementID.Value);
                    if (itf != null)
                    {
                        string val = itf.Value;
                        if (val == "Disabled")
                        {
                            stacking.Enabled = false;
                        }
                        else
                        {
                            for (int i = 0; i <= 32; i++)
                            {
                                if (val.Split(' ')[0] == i.ToString())
                                {
                                    stacking.BufferCount = i;
                                    break;
                                }
                            }
                            stacking.Enabled = true;
                        }
                        // The current size is reapplied after the stacking change, which also
                        // blocks frames while the format is set.
                        SetVideoformatFromSize(_cmdVideoformat.SelectedItem.ToString());
                    }
                }
            }

            // These run for every property change, including those kept out of the dialog above.
            AutoWDR.Update(e);
            FilterPipelineManager.UpdateParams(e);
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke on the live view, so callers on any thread can
        /// use it. The correction switch is turned off before the calibration dialog opens; on OK
        /// the calibration button is pushed, and on cancel the switch stays off.
        /// </summary>
        public void OnInvalidWhiteImage(bool start = false)
        {
            View.LiveView.BeginInvoke(new MethodInvoker(() =>
            {
                var itf = Instance.Model.Device.FindInterface<SwitchInterface>(PropertyID.CRACorrection, PropertyElementID.Value);
                itf.Switch = false;
                var dlg = new CRACalibration(start)
                {
                    StartPosition = FormStartPosition.CenterParent
                };
                if (dlg.ShowDialog(View as IWin32Window) == DialogResult.OK)
                {
                    Model.Device.FindInterface<ButtonInterface>(PropertyID.CRACorrection, PropertyElementID.CRACalibration).Push();
                    // Re-enables the correction switch once, 1000 ms after the calibration push; a
                    // period of 0 means the timer never repeats. The field keeps the timer from
                    // being collected before it fires.
                    var timer = new System.Threading.Timer(o =>
                    {
                        itf.Switch = true;
                    });
                    _craSwitchTimer = timer;
                    timer.Change(1000, 0);
                }
            }));
        }

        private void Device_OnPropertyInvalid(object sender, PropertyUpdateEventArgs e)
        {
            // On Yes the device falls back to another format and the format list is rebuilt; on No
            // the format is left as it is.
            if (View.ShowErrorMessage(Localization.String_PropertyNotSupported, Localization.String_Error, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Falls back to the fifth entry in the device format list, or to the last entry
                // when there are fewer than five formats.
                Model.Device.VideoFormat = Model.Device.VideoFormats.ToArray()[Math.Min(4, Model.Device.VideoFormats.Count() - 1)];
                UpdateVideoformatMenu();
            }
        }

        /// <summary>
        /// Disables capture and filter controls and closes the dialogs tied to the device. The
        /// saved language is selected again before the localized texts are read, and the message
        /// appears both in a box and on the live view.
        /// </summary>
        private void Device_DeviceLost(object sender, DeviceLostEventArgs e)
        {
            this.UpdateUi();
            View.CloseFilterDialog();
            View.CloseSequenceTimerDialog();
            View.ClosePropertyDialog();
            View.SnapButtonEnabled = false;
            View.DeviceSettingsButtonEnabled = false;
            View.SetMenuEnabled(MenuIDs.Tab_Capture, false);
            View.SetMenuEnabled(MenuIDs.Tab_Filter, false);
            Util.LocalizationManager.SelectLanguage(this.Model.SelectedLanguage);
            string msg = string.Format(Localization.String_DeviceLost + " {0}", e.DeviceName);
            View.ShowErrorMessage(msg, MainViewModel.ApplicationName, MessageBoxButtons.OK);
            View.OnLiveViewError(msg + " " + Environment.NewLine + Localization.String_Reconnect);
        }

        /// <summary>
        /// Records the queried coordinates and returns the color held in _lastPixelColor.
        /// </summary>
        public Color GetLastPixel(int x, int y)
        {
            _lastMousePoint.X = x;
            _lastMousePoint.Y = y;
            return this._lastPixelColor;
        }

        /// <summary>
        /// While the gate is open, runs CPU filters when needed, hands the image to the pipeline
        /// for display, and signals _waitHandle when done.
        /// </summary>
        private void Device_ImageReady(object sender, ImageReadyEventArgs e)
        {
            if (this._liveVideoIsRunning)
            {
                // Reset before the checks so a waiting caller blocks from this point on. The flag
                // is read again after the reset, since a caller may have cleared it in between and
                // passed its Wait. The early return sets the handle again.
                this._waitHandle.Reset();
                if (!this._liveVideoIsRunning || Model.Device == null || !Model.Device.DeviceValid)
                {
                    this._waitHandle.Set();
                    return;
                }
                // The same parameters go to the CPU filter list and to the overlay.
                var parameters = new ImageTransformParameters(Model.Device.Source);
                Stacking stacking = FindFilter<Stacking>();
                // The CPU filter list runs only when the pipeline is not in GPU mode or when WDR,
                // VCDUtil.MfoAuto, VCDUtil.MfoStacking or stacking is active. If the filter list
                // throws, the error is logged and the unfiltered descriptor is displayed.
                if (FilterPipelineManager.Mode != FilterPipelineMode.GPU ||
                    AutoWDR.WDREnabled ||
                    VCDUtil.MfoAuto ||
                    VCDUtil.MfoStacking ||
                    stacking.Enabled)
                {
                    InStackProfiler.StartSection("MainViewController::CPU_Filters");
                    try
                    {
                        e.ImageDescriptor = FilterList.NotifyNewImage(e.ImageDescriptor, parameters);
                    }
                    catch (Exception error)
                    {
                        Log.WriteLine(Localization.String_FilterListError);
                        Log.WriteException(error);
                    }
                    InStackProfiler.EndSection();
                }
                View.UpdateOverlayParams(parameters);

                InStackProfiler.StartSection("Device_ImageReady:: UpdateView");
                try
                {
                    FilterPipelineManager.UpdateView(e.ImageDescriptor);
                }
                catch (Exception error)
                {
                    Log.WriteLine(Localization.String_FilterListError);
                    Log.WriteException(error);
                }
                InStackProfiler.EndSection();
                // Forces a collection at most every 3 s of wall time, measured in milliseconds.
                // gcTimer starts at 0, so the first frame always collects; later, a frame at t =
                // 10 000 ms collects only if the last collection was before 7 000 ms.
                if (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - this.gcTimer > 3000)
                {
                    this.gcTimer = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    GC.Collect();
                }
                this._waitHandle.Set();
            }
        }

        /// <summary>
        /// Stops the device and reports it, formatting the device object into the message through
        /// its ToString.
        /// </summary>
        private void Device_NoImagesInLiveMode(object sender, EventArgs e)
        {
            this.Model.Device.Stop();
            View.ShowErrorMessage(String.Format(Localization.String_NoImagesInLiveMode, this.Model.Device), MainViewModel.ApplicationName, MessageBoxButtons.OK);
            this.View.OnLiveViewError(Localization.String_LiveViewNoImages);
        }

        private void Model_ImageSequenceSnap(object sender, ImageSequenceSnapEventArgs e)
        {
            View.UpdateSnapFileName(e.Filename);
        }

        private void Model_DeviceListChanged(object sender, DeviceListChangedEventArgs e)
        {
            UpdateDeviceList();
        }

        /// <summary>
        /// Only filters whose ImageTransformExportAttribute says Visible reach the filter UI. Every
        /// supported filter type must carry that attribute, since element [0] is read directly.
        /// Plugins are notified even when the model has no filter list.
        /// </summary>
        private void Model_DeviceChanged(object sender, EventArgs e)
        {
            if (Model.SupportedFilters != null)
            {
                var visibleFilters = new List<IImageTransform>();
                foreach (var filter in Model.SupportedFilters)
                {
                    var visibility = filter.GetType().GetCustomAttributes(typeof(ImageTransformExportAttribute), false)[0] as ImageTransformExportAttribute;
                    if (visibility.Visible)
                        visibleFilters.Add(filter);
                }
                View.SetInstalledFilters(visibleFilters);
            }

            this.PluginContext.OnDeviceChanged();
        }

        private void Model_DeviceChange(object sender, EventArgs e)
        {
            this.PluginContext.OnDeviceChange();
        }

        /// <summary>
        /// Maps model error IDs to localized messages; IDs not listed here show nothing.
        /// </summary>
        private void Model_Error(object sender, ErrorEventArgs e)
        {
            switch (e.ID)
            {
                case ErrorID.SnapError:
                    View.ShowErrorMessage(Localization.String_FailedToSnap, MainViewModel.ApplicationName, MessageBoxButtons.OK);
                    break;
                case ErrorID.IOError:
                    View.ShowErrorMessage(Localization.String_FailedToSaveImage, MainViewModel.ApplicationName, MessageBoxButtons.OK);
                    break;
                case ErrorID.UnknownImageFormat:
                    View.ShowErrorMessage(Localization.String_UnknownFileFormat, MainViewModel.ApplicationName, MessageBoxButtons.OK);
                    break;
                case ErrorID.Unknown:
                    View.ShowErrorMessage(Localization.Strin_UnknownSaveError, MainViewModel.ApplicationName, MessageBoxButtons.OK);
                    break;
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so subclasses do not count; First throws
        /// InvalidOperationException when no supported filter matches.
        /// </summary>
        public T FindFilter<T>()
        {
            return (T)Model.SupportedFilters.First(f => typeof(T) == f.GetType());
        }

        /// <summary>
        /// Sets the WDR, tone mapping and debayer filters to the same state; UpdateDevice turns all
        /// three off for each newly opened device.
        /// </summary>
        public void SetCustomFiltersEnabled(bool enabled)
        {
            var toneMapping = FindFilter<ICCapture.Net.Filter.ToneMappingY>();
            var wdrFilter = FindFilter<ICCapture.Net.Filter.WdrFilter>();
            var deBayer = FindFilter<ICCapture.Net.Filter.DeBayerFilter>();

            if (wdrFilter != null)
                wdrFilter.Enabled = enabled;
            if (toneMapping != null)
                toneMapping.Enabled = enabled;
            if (deBayer != null)
                deBayer.Enabled = enabled;
        }

        /// <summary>
        /// Opens the named device through the model. For a valid device it subscribes the frame and
        /// device handlers, resets WDR and custom filters, restores saved state, rebuilds the UI
        /// and starts the device; any exception there leads to the live-start recovery dialog. An
        /// invalid device stops the image sequence and closes the property dialog.
        /// </summary>
        private void UpdateDevice(string name)
        {
            Model.SetDevice(name);
            if (DeviceValid)
            {
                try
                {
                    Model.Device.ImageReady += Device_ImageReady;
                    Model.Device.DeviceLost += Device_DeviceLost;
                    Model.Device.PropertyChanged += Device_PropertyChanged;
                    Model.Device.LiveStart += Device_LiveStart;
                    Model.Device.LiveStop += Device_LiveStop;
                    Model.Device.PropertyInvalid += Device_OnPropertyInvalid;
                    Model.Device.NoImagesInLiveMode += Device_NoImagesInLiveMode;

                    SetWDRButtonChecked(false);
                    SetCustomFiltersEnabled(false);

                    // With no saved state for this device, names containing the substring tested
                    // here open the calibration dialog in start mode.
                    if (!Model.LoadDeviceState())
                        if (Model.Device.Name.Contains("73AUC04"))
                            OnInvalidWhiteImage(true);

                    View.ResetPropertyDialog();
                    // UpdateUi builds the format list, which already applies the automatic pixel
                    // format before Start below.
                    UpdateUi();
                    // Bitmap sources take their format from the current size here; for them
                    // SetVideoformatFromSize only starts live.
                    if (Model.Device.Source is BitmapImageSource)
                    {
                        SetVideoformatFromSize(Model.Device.VideoFormatCurrent.ToString());
                    }
                    Model.Device.Start();
                    Model.ResetImageSequence();
                }
                catch
                {
                    View.CloseSequenceTimerDialog();
                    OnStartLiveFailed();
                }
            }
            else
            {
                this.Model.StopImageSequence();
                View.ClosePropertyDialog();
            }
        }

        /// <summary>
        /// Disables device controls, clears the property group, then asks for settings in the
        /// device dialog. On OK the first returned value serves as the size string; if live fails
        /// again the method calls itself, so the dialog repeats until the user cancels or live
        /// starts. On cancel the device is closed and the error stays on the live view.
        /// </summary>
        private void OnStartLiveFailed()
        {
            View.ClosePropertyDialog();
            View.SnapButtonEnabled = false;
            View.DeviceSettingsButtonEnabled = false;
            View.SetMenuItemEnabled(PropertyID.VideoFormat.ToString(), false);
            View.SetMenuItemEnabled(PropertyID.Framerate.ToString(), false);
            View.ClearMenu(MenuIDs.Tab_Device, MenuIDs.Group_Properties);
            string msg = Localization.String_FailedToStartLive;
            View.ShowErrorMessage(msg, MainViewModel.ApplicationName, MessageBoxButtons.OK);

            string device = string.Empty, bayer = string.Empty, size = string.Empty, gpu = string.Empty;
            if (View.ShowDeviceDialog(Model.Device, ref device, ref size, ref bayer, ref gpu) == DialogResult.OK)
            {
                try
                {
                    // Combines the automatic pixel format with the size. Example: size 1280x720
                    // with Y800 chosen gives Y800 (1280x720).
                    Model.UpdateDeviceSettings($"{GetAutoPixformat(device)} ({device})", size, bayer, gpu);
                    SetVideoformatFromSize(device);
                    Model.StartLive();
                }
                catch
                {
                    OnStartLiveFailed();
                }
            }
            else
            {
                Model.CloseDevice();
                View.OnLiveViewError(msg);
            }
            UpdateUi();
        }

        /// <summary>
        /// Enables controls by device state, then rebuilds every ribbon list. Video norm comes
        /// before video format and framerate, and format before framerate, since each later list
        /// depends on the earlier setting. A failure in the properties menu is only logged.
        /// </summary>
        private void UpdateUi()
        {
            var validDeviceOpen = this.DeviceValid;
            // The settings button needs at least one property interface, not just a valid device.
            var havePropertyInterfaces = validDeviceOpen && this.Model.Device.Properties.Count() > 0;

            View.SetMenuItemEnabled(PropertyID.VideoFormat.ToString(), validDeviceOpen);
            View.SetMenuItemEnabled(PropertyID.Framerate.ToString(), validDeviceOpen);

            View.UpdateDevice(validDeviceOpen ? this.Model.Device.UniqueName.ToString() : String.Empty);

            View.SnapButtonEnabled = validDeviceOpen;
            View.DeviceSettingsButtonEnabled = havePropertyInterfaces;

            View.SetMenuEnabled(MenuIDs.Tab_Capture, validDeviceOpen);
            View.SetMenuEnabled(MenuIDs.Tab_Filter, validDeviceOpen);

            UpdateDeviceList();
            UpdateInputChannelMenu();
            UpdateVideonormMenu();
            UpdateVideoformatMenu();
            UpdateBinningSkippingMenu();
            UpdateFramerateMenu();
            try
            {
                UpdatePropertiesMenu();
            }
            catch
            {
                Log.WriteLine("Failed to update properties menu.");
            }
            UpdateDeviceInfo();
        }

        private void UpdateDeviceList()
        {
            View.UpdateDeviceList(VideoCaptureDevice.UniqueDeviceList);
        }

        /// <summary>
        /// Bitmap sources show their name and pixel size with an empty framerate; camera devices
        /// show name with serial number and N/A for a format or framerate the device does not
        /// report; without a valid device all three are empty.
        /// </summary>
        public void UpdateDeviceInfo()
        {
            string name = string.Empty;
            string resolution = string.Empty;
            string framerate = string.Empty;
            if (DeviceValid)
            {
                if (Model.Device.Source is BitmapImageSource)
                {
                    BitmapImageSource bitmapSource = Model.Device.Source as BitmapImageSource;
                    name = bitmapSource.ToString();
                    resolution = $"{bitmapSource.Size.Width}x{bitmapSource.Size.Height}";
                }
                else
                {
                    name = Model.Device.ToString() + " (" + Model.Device.SerialNumber + ")";
                    resolution = Model.Device.VideoFormatsAvailable ? Model.Device.VideoFormat : "N/A";
                    framerate = Model.Device.FramerateAvailable ? Model.Device.Framerate : "N/A";
                }
            }
            View.UpdateDeviceInfo(name, resolution, framerate);
        }

        /// <summary>
        /// Changing the channel stops and restarts live, and any error opens the recovery dialog.
        /// The handler is attached after the current channel is selected, so the initial selection
        /// does not run it.
        /// </summary>
        private void UpdateInputChannelMenu()
        {
            string stringID = PropertyIDExtensions.ToFriendlyString(PropertyID.InputChannel);

            if (this.DeviceValid && this.Model.Device.InputChannelAvailable)
            {
                var inputChannelControl = View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, stringID);
                if (inputChannelControl != null)
                {
                    inputChannelControl.Image = MainViewUtil.TryGetImage((Control)View, PropertyID.InputChannel.ToString());
                    inputChannelControl.Items.AddRange(Model.Device.InputChannels.ToArray());
                    inputChannelControl.SelectedItem = this.Model.Device.InputChannel;
                    inputChannelControl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            Model.StopLive();
                            Model.Device.InputChannel = inputChannelControl.SelectedItem.ToString();
                            Model.StartLive();
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }
                        UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                View.SetMenuItemEnabled(stringID, false);
            }
        }

        private void UpdateFocusPickMenu()
        {
            var focusButton = View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Settings, "test") as DevComponents.DotNetBar.ButtonItem;
            focusButton.SplitButton = true;
            focusButton.Image = MainViewUtil.TryGetImage((Control)View, PropertyID.VideoNorm.ToString());
        }

        /// <summary>
        /// Same stop, set and restart pattern as the input channel list, with recovery through
        /// OnStartLiveFailed.
        /// </summary>
        private void UpdateVideonormMenu()
        {
            string stringID = PropertyIDExtensions.ToFriendlyString(PropertyID.VideoNorm);

            if (this.DeviceValid && this.Model.Device.VideoNormAvailable)
            {
                var videoNormControl = View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, stringID);
                if (videoNormControl != null)
                {
                    videoNormControl.Image = MainViewUtil.TryGetImage((Control)View, PropertyID.VideoNorm.ToString());
                    videoNormControl.Items.AddRange(Model.Device.VideoNorms.ToArray());
                    videoNormControl.SelectedItem = this.Model.Device.VideoNorm;
                    videoNormControl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            Model.StopLive();
                            Model.Device.VideoNorm = videoNormControl.SelectedItem.ToString();
                            // Framerates and video format may be flagged as unavailable, depending on the video norm.
                            UpdateVideoformatMenu();
                            UpdateFramerateMenu();
                            Model.StartLive();
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }

                        UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                View.SetMenuItemEnabled(stringID, false);
            }
        }

        /// <summary>
        /// Closes the frame gate and blocks until the frame handler has signalled _waitHandle, so
        /// no frame is mid-processing while the format changes. Pair each call with
        /// ImageReadyResume.
        /// </summary>
        private void ImageReadyWaitAndBlock()
        {
            this._liveVideoIsRunning = false;
            this._waitHandle.Wait();
        }

        /// <summary>
        /// Reopens the gate whether or not live video is running.
        /// </summary>
        private void ImageReadyResume()
        {
            this._liveVideoIsRunning = true;
        }

        /// <summary>
        /// Bitmap sources always use RGB32. Otherwise the first _colorFormats entry contained in
        /// any device format string wins; if that is Y16 while 16-bit is off, Y800 is used when
        /// offered, else Y16 stays. Example: Y16 and Y800 formats with the 16-bit switch off give
        /// Y800; only RGB24 and YUY2 formats give RGB24.
        /// </summary>
        private string GetAutoPixformat(string size)
        {
            string pixFormat = string.Empty;
            if (Model.Device.Source is BitmapImageSource)
            {
                pixFormat = "RGB32";
            }
            else
            {
                foreach (var pf in _colorFormats)
                {
                    if (Model.Device.VideoFormats.Any(fmt => fmt.Contains(pf)))
                    {
                        if (pf == "Y16" && !_16bitIsEnabled)
                        {
                            if (Model.Device.VideoFormats.Any(fmt => fmt.Contains("Y800")))
                            {
                                pixFormat = "Y800";
                                break;
                            }
                        }
                        pixFormat = pf;
                        break;
                    }
                }
            }


            // For device names containing the substring tested here, Y16 becomes Y800 at the
            // listed size and binning pairs; the first size applies in any binning mode. Only here
            // does the size argument matter.
            if (pixFormat == "Y16" && Model.Device.Name.Contains("AFU420"))
            {
                var skip = Model.Device.BinningSkipping;
                if (size == "7716x5360" ||
                    (skip == "Binning 2x" && size == "3852x2680" ||
                    (skip == "Binning 4x" && size == "1920x1340")))
                {
                    pixFormat = "Y800";
                }
            }
            return pixFormat;
        }

        /// <summary>
        /// Blocks frame handling, picks the pixel format and pipeline mode, then switches the
        /// device to a format string built as pixel format plus size in brackets when it differs
        /// from the current one. Y16 and Y800 follow GPUEnabled; other formats use the GPU.
        /// Example: 1920x1080 with Y800 and GPUEnabled false gives CPU mode and Y800 (1920x1080).
        /// </summary>
        public void SetVideoformatFromSize(string size)
        {
            ImageReadyWaitAndBlock();
            var pixFormat = GetAutoPixformat(size);
            if (pixFormat == "Y16" || pixFormat == "Y800")
            {
                if (GPUEnabled)
                    FilterPipelineManager.Mode = FilterPipelineMode.GPU;
                else
                    FilterPipelineManager.Mode = FilterPipelineMode.CPU;
            }
            else
            {
                FilterPipelineManager.Mode = FilterPipelineMode.GPU;
            }
            if (Model.Device.Source is BitmapImageSource)
            {
                this.Model.StartLive();
            }
            else
            {
                var newFormat = string.Format("{0} ({1})", pixFormat, size);

                // An equal format skips the stop and restart, so reapplying the current selection
                // only updates the pipeline mode.
                if (Model.Device.VideoFormatsAvailable && newFormat != Model.Device.VideoFormat)
                {
                    Model.StopLive();
                    Model.Device.VideoFormat = newFormat;
                    Model.StartLive();
                    UpdateFramerateMenu();
                    UpdateDeviceInfo();
                }
            }
            ImageReadyResume();
        }

        /// <summary>
        /// Setting the flag reapplies the selected video size so the pipeline mode follows at once;
        /// _cmdVideoformat must already hold a selection.
        /// </summary>
        public bool GPUEnabled
        {
            get { return _GPUEnabled; }
            set
            {
                _GPUEnabled = value;

                SetVideoformatFromSize(_cmdVideoformat.SelectedItem.ToString());

                UpdateDeviceInfo();
            }
        }

        /// <summary>
        /// Distinct frame sizes offered by the device, smallest area first. Several pixel formats
        /// share a size, so duplicates are dropped after formatting. Example: Y800 and RGB32 at
        /// 640x480 plus Y800 at 1920x1080 give 640x480 and 1920x1080. Requires the VideoFormat
        /// property to be an ICVideoformatProperty.
        /// </summary>
        private IEnumerable<string> VideoformatSizeStrings
        {
            get
            {
                var pFmt = Model.Device.Properties.FirstOrDefault(p => p.ID == PropertyID.VideoFormat) as ICVideoformatProperty;
                var sizes = Model.Device.VideoFormats.Select(fmt => pFmt.FormatFromString(fmt)).
                    Select(fmt => new Size(fmt.Width, fmt.Height)).ToList();

                sizes.Sort(new Comparison<Size>((a, b) =>
                {
                    // The sort key is pixel count, so 1280x720 (921 600 pixels) comes before
                    // 1024x1024 (1 048 576 pixels).
                    return (a.Width * a.Height) - (b.Width * b.Height);
                }));

                var stringList = sizes.Select(s => s.Width + "x" + s.Height).ToList();
                return stringList.Distinct();
            }
        }

        /// <summary>
        /// Lists sizes rather than full format strings; the pixel format is added by
        /// SetVideoformatFromSize. The control is kept in _cmdVideoformat, and the current size is
        /// applied once before the change handler is attached.
        /// </summary>
        public void UpdateVideoformatMenu()
        {
            string stringID = PropertyIDExtensions.ToFriendlyString(PropertyID.VideoFormat);
            if (this.DeviceValid && this.Model.Device.VideoFormatsAvailable)
            {
                var menuControl = View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, stringID);
                _cmdVideoformat = menuControl;
                if (menuControl != null)
                {
                    menuControl.Image = MainViewUtil.TryGetImage((Control)View, PropertyID.VideoFormat.ToString());
                    menuControl.Items.AddRange(VideoformatSizeStrings.ToArray());
                    menuControl.SelectedItem = Model.Device.VideoFormatCurrent.Width + "x" + Model.Device.VideoFormatCurrent.Height;
                    SetVideoformatFromSize(menuControl.SelectedItem.ToString());
                    menuControl.SelectedIndexChanged += new System.EventHandler((s, e) =>
                    {
                        try
                        {
                            SetVideoformatFromSize(menuControl.SelectedItem.ToString());
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }
                    });
                    UpdateDeviceInfo();
                }
            }
            else
            {
                View.SetMenuItemEnabled(stringID, false);
            }
        }

        /// <summary>
        /// Selects the list item with the width and height of a full format string; when no item
        /// matches, the selection becomes null.
        /// </summary>
        public void UpdateSelectedVideoformat(string format)
        {
            if (_cmdVideoformat != null)
            {
                var pFmt = Model.Device.Properties.FirstOrDefault(p => p.ID == PropertyID.VideoFormat) as ICVideoformatProperty;
                var s   = pFmt.FormatFromString(format);
                var fmtStr = s.Width + "x" + s.Height;
                var fmt = _cmdVideoformat.Items.OfType<object>().FirstOrDefault(fmt0 => fmt0.ToString() == fmtStr);
                _cmdVideoformat.SelectedItem = fmt;
            }
        }

        /// <summary>
        /// Matches by exact string, so fps must be in the rounded form the list items use, as
        /// produced by UpdateFramerateMenu.
        /// </summary>
        public void UpdateSelectedFramerate(string fps)
        {
            if (_cmdFramerates != null)
            {
                _cmdFramerates.SelectedItem = _cmdFramerates.Items.OfType<object>().FirstOrDefault(fmt => fmt.ToString() == fps.ToString());
            }
        }

        /// <summary>
        /// Changing binning changes the offered formats, so the format, binning and framerate lists
        /// are rebuilt before live restarts; the current framerate is then written back to the
        /// device. Unlike the other lists, an unsupported mode removes the item instead of
        /// disabling it.
        /// </summary>
        public void UpdateBinningSkippingMenu()
        {
            string stringID = PropertyIDExtensions.ToFriendlyString(PropertyID.BinningSkipping);

            if (this.DeviceValid && this.Model.Device.BinningSkippingModeAvailable)
            {
                var menuControl = View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, stringID);
                if (menuControl != null)
                {
                    menuControl.Image = MainViewUtil.TryGetImage((Control)View, PropertyID.BinningSkipping.ToString());
                    menuControl.Items.AddRange(Model.Device.BinningSkippingModes.ToArray());
                    menuControl.SelectedItem = this.Model.Device.BinningSkipping;
                    menuControl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            Model.Device.BinningSkipping = menuControl.SelectedItem.ToString();
                            UpdateVideoformatMenu();
                            UpdateBinningSkippingMenu();
                            UpdateFramerateMenu();
                            Model.StartLive();
                            Model.Device.Framerate = Model.Device.Framerate;
                        }
                        catch(Exception ex)
                        {
                            Log.WriteException(ex);
                            OnStartLiveFailed();
                        }

                        UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                View.RemoveMenuItem(stringID);
            }
        }

        public void UpdateFramerateMenu()
        {
            string stringID = PropertyIDExtensions.ToFriendlyString(PropertyID.Framerate);
            if (this.DeviceValid && this.Model.Device.FramerateAvailable)
            {
                var menuControl = View.AddMenuButtonList(MenuIDs.Tab_Device, MenuIDs.Group_Settings, stringID);
                _cmdFramerates = menuControl;
                if (menuControl != null)
                {
                    menuControl.Image = MainViewUtil.TryGetImage((Control)View, PropertyID.Framerate.ToString());
                    // Items are device framerates rounded to two decimals in the current culture:
                    // 29.970029 shows as 29.97, or 29,97 where the culture uses a comma.
                    menuControl.Items.AddRange(Model.Device.Framerates.Select(str => Math.Round(Convert.ToSingle(str), 2).ToString()).ToArray());
                    menuControl.SelectedItem = Math.Round(Convert.ToSingle(Model.Device.Framerate), 2).ToString();
                    menuControl.SelectedIndexChanged += (s, e) =>
                    {
                        try
                        {
                            Model.StopLive();
                            // Rounded items can't be matched exactly, so the device rate closest
                            // to the selected number is chosen. Example: selecting 29.97 among
                            // 30.0000, 29.970029 and 15 gives differences 0.03, about 0.00003 and
                            // 14.97, so 29.970029 is set. Any rate within 9999 of the selection
                            // replaces the start value.
                            string match = string.Empty;
                            var selFramerate = Convert.ToSingle(menuControl.SelectedItem.ToString());
                            var diff = 9999.0f;
                            foreach (var str in Model.Device.Framerates)
                            {
                                var d = Math.Abs(Convert.ToSingle(str) - selFramerate);
                                if (d < diff)
                                {
                                    diff = d;
                                    match = str;
                                }
                            }

                            Model.Device.Framerate = match;

                            Model.StartLive();
                        }
                        catch
                        {
                            OnStartLiveFailed();
                        }
                        UpdateDeviceInfo();
                    };
                }
            }
            else
            {
                View.SetMenuItemEnabled(stringID, false);
            }
        }

        public void SetWDRButtonChecked(bool value)
        {
            if (_wdrButton != null)
                _wdrButton.Checked = value;
        }

        /// <summary>
        /// Groups device properties by category and takes the first category holding any requested
        /// ID. The button then shows every property of that category, minus the ignored elements,
        /// under the localized category name. Example: requesting Exposure where one category holds
        /// Exposure and Gain fills the button with both. Returns null when no category matches or
        /// the view has no such control.
        /// </summary>
        public MenuButton AddGenericPropertyButton(string name, List<PropertyElementID> ignore, params PropertyID[] param)
        {
            var propertiesByCategory = this.Model.Device.Properties
                .Select(p => p.Category)
                .Distinct()
                .ToDictionary(k => k, k => this.Model.Device.Properties.Where(p => p.Category == k).ToList());

            var validCategory = propertiesByCategory.Keys
                 .FirstOrDefault(k => propertiesByCategory[k]
                 .Any(prop => param.ToList()
                     .Any(p => p == prop.ID)));

            if (validCategory != null)
            {
                var control = View.GetMenuControl<MenuPropertyPageButton>(MenuIDs.Tab_Device, MenuIDs.Group_Properties, name);
                if (control != null)
                {
                    control.Image = MainViewUtil.TryGetImage((Control)View, name);
                    control.Update(View, propertiesByCategory[validCategory], ignore);
                    control.Text = PropertyDialogDesign.PropertyDialogController.GetLocalized(validCategory) + " <expand/>";
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the button only when the device has a WDR property, then applies the state saved
        /// for this device.
        /// </summary>
        public void UpdateWdrMenu()
        {
            // Add WDR button if the property is available.
            if (this.Model.Device.Properties.FirstOrDefault(p => p.ID == PropertyID.WDR) != null)
            {
                string wdrString = Localization.ResourceManager.GetString("String_MultiFrameOutput");
                _wdrButton = View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Properties, wdrString);
                _wdrButton.AutoCheckOnClick = true;
                _wdrButton.Image = MainViewUtil.TryGetImage((Control)View, "multiFrameOutput");
                // The button's checked state after the click becomes the new WDR state.
                _wdrButton.Click += (s, e) =>
                {
                    var buttonSrc = (IMenuButton)s;
                    try
                    {
                        UpdateWDR(buttonSrc.Checked);
                    }
                    catch { }
                };

                // Per device wdr state.
                if (Model.WdrEnabled)
                {
                    UpdateWDR(true);
                    SetWDRButtonChecked(true);
                }
            }
        }

        /// <summary>
        /// Keeps the model, AutoWDR and the button in step; AutoWDR.WDREnabled also forces the CPU
        /// filter path in Device_ImageReady.
        /// </summary>
        public void UpdateWDR(bool enabled)
        {
            Model.WdrEnabled = enabled;
            AutoWDR.WDREnabled = enabled;
            SetWDRButtonChecked(enabled);
        }

        /// <summary>
        /// True while the Auto Focus button is armed and waiting for a click on the live view;
        /// cleared by OnMouseClick and by PreFilterMessage for clicks elsewhere.
        /// </summary>
        private volatile bool _onFocusAtPoint = false;

        /// <summary>
        /// Triggers one-push focus when the device has that button; otherwise does nothing.
        /// </summary>
        private void StartAutoFocus()
        {
            var focusButton = Model.Device.FindInterface<ButtonInterface>(PropertyID.Focus, PropertyElementID.OnePush);
            if (focusButton != null)
            {
                focusButton.Push();
            }
        }
        /// <summary>
        /// Moves the focus region around the clicked point when the device exposes the region
        /// switch and all four edges, then triggers one-push focus. Errors while setting the region
        /// are ignored and focus is still triggered.
        /// </summary>
        private void StartAutoFocus(Point p)
        {
            try
            {
                //Activate ROI if possible.
                var roiSwitch = Model.Device.FindInterface<SwitchInterface>(PropertyID.Focus, PropertyElementID.AutoRoiEnable);
                if (roiSwitch != null)
                {
                    var roiLeft = Model.Device.FindInterface<RangeInterface>(PropertyID.Focus, PropertyElementID.AutoRoiLeft);
                    var roiTop = Model.Device.FindInterface<RangeInterface>(PropertyID.Focus, PropertyElementID.AutoRoiTop);
                    var roiRight = Model.Device.FindInterface<RangeInterface>(PropertyID.Focus, PropertyElementID.AutoRoiRight);
                    var roiBottom = Model.Device.FindInterface<RangeInterface>(PropertyID.Focus, PropertyElementID.AutoRoiBottom);

                    if (roiLeft != null && roiTop != null && roiRight != null && roiBottom != null)
                    {
                        roiSwitch.Switch = true;
                        // The region is a 64-pixel box centred on the clicked image pixel and
                        // clipped to the frame. Example: a click at image (10, 500) in 1920x1080
                        // gives left 0, top 468, right 42, bottom 532.
                        var pf = View.DataPointFromWindowPoint(new PointF(p.X, p.Y));
                        roiLeft.Value = (int)Math.Max(0, pf.X - 32);
                        roiTop.Value = (int)Math.Max(0, pf.Y - 32);
                        roiRight.Value = (int)Math.Min(Model.Device.VideoFormatCurrent.Width - 1, pf.X + 32);
                        roiBottom.Value = (int)Math.Min(Model.Device.VideoFormatCurrent.Height - 1, pf.Y + 32);
                        // Accepts a comma as decimal separator. The timeout is 30 000 ms divided
                        // by the rate clamped to 1..30 and truncated, capped at 5000 ms: 15 fps
                        // gives 2000 ms, 60 fps gives 1000 ms, 2 fps gives 5000 ms.
                        float fps = float.Parse(Model.Device.Framerate.Replace(",", "."), NumberFormatInfo.InvariantInfo);
                        int timeout = Math.Min(5000, 30000 / (int)Math.Max(1f, Math.Min(30f, fps)));

                        // After the timeout the timer stops itself and turns the region switch off
                        // again; Elapsed runs on a thread pool thread.
                        var timer = new System.Timers.Timer(timeout);
                        timer.Elapsed += new ElapsedEventHandler((s, e) =>
                        {
                            timer.Stop();
                            roiSwitch.Switch = false;
                        });
                        timer.Start();
                    }
                }
            }
            catch { }
            StartAutoFocus();
        }

        /// <summary>
        /// 0x0201 to 0x0203 are the Win32 left-button down, up and double-click messages. A left
        /// click on any window other than the live view disarms point focus. Always returns false,
        /// so every message is still dispatched normally.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg >= 0x0201 && m.Msg <= 0x0203)
            {
                if (_onFocusAtPoint && Control.FromHandle(m.HWnd) != View.LiveView)
                {
                    _onFocusAtPoint = false;
                    _focusButton.Checked = false;
                    ((Form)this.View).Cursor = Cursors.Default;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the button only when the focus one-push button exists; each click toggles the armed
        /// state that OnMouseClick and PreFilterMessage consume.
        /// </summary>
        private void AddAutoFocusButton()
        {
            if (Model.Device.FindInterface(PropertyID.Focus, PropertyElementID.OnePush, PropertyInterfaceID.Button) != null)
            {
                var focusPointSwitch = Model.Device.FindInterface<SwitchInterface>(PropertyID.Focus, PropertyElementID.AutoRoiEnable);

                _focusButton = View.AddMenuButton(MenuIDs.Tab_Device, MenuIDs.Group_Properties, "Auto Focus") as DevComponents.DotNetBar.ButtonItem;
                _focusButton.Image = MainViewUtil.TryGetImage((Control)View, "Focus");

                ((DevComponents.DotNetBar.BaseItem)_focusButton).Click += (sender, e) =>
                {
                    if (!_onFocusAtPoint)
                    {
                        _focusButton.Checked = true;
                        this._onFocusAtPoint = true;
                    }
                    else
                    {
                        _focusButton.Checked = false;
                        this._onFocusAtPoint = false;
                    }
                };
            }
        }

        /// <summary>
        /// Both property groups are cleared first, then refilled only for a valid device, so
        /// without one they stay empty.
        /// </summary>
        public void UpdatePropertiesMenu()
        {
            if (!PropertyMenuControlsEnabled) return;

            View.ClearMenu(MenuIDs.Tab_Device, MenuIDs.Group_Properties);
            View.ClearMenu(MenuIDs.Tab_Filter, MenuIDs.Group_Filterproperties);

            if (DeviceValid)
            {
                UpdateWdrMenu();

                AddAutoFocusButton();

                // Camera properties go to the device tab, with no custom groups.
                AddGenericPropertyMenu(MenuIDs.Tab_Device, MenuIDs.Group_Properties,
                    new PropertyID[] {
                        PropertyID.Focus,
                        PropertyID.SensorPixBitdepth,
                        PropertyID.Sharpness,
                        PropertyID.Exposure,
                        PropertyID.Gain,
                        PropertyID.WhiteBalance,
                        PropertyID.Saturation,
                        PropertyID.Hue,
                        PropertyID.Gamma,
                        PropertyID.Brightness,
                        PropertyID.Contrast,
                        PropertyID.ToneMapping
                    },
                    new PropertyElementID[] {
                        PropertyElementID.OnePush,
                        PropertyElementID.Value,
                        PropertyElementID.Range,

                        PropertyElementID.Tone_mapping_mode,
                        PropertyElementID.Master_strengh,
                        PropertyElementID.Black_sun_suppresion,
                        PropertyElementID.Result_shift,

                        PropertyElementID.ToneMapping16Bit
                    },
                    null);

                // Filter properties go to the filter tab; the dictionary is passed as
                // customGroups, keyed by property ID.
                AddGenericPropertyMenu(MenuIDs.Tab_Filter, MenuIDs.Group_Filterproperties,
                    new PropertyID[] {
                        PropertyID.PerspectiveCorrection,
                        PropertyID.Vingetting,
                        PropertyID.Equalize,
                        PropertyID.WarpPerspective,
                        PropertyID.CRACorrection
                    },
                    new PropertyElementID[] {
                        PropertyElementID.Value,
                        PropertyElementID.Fovx,
                        PropertyElementID.Fovy,
                        PropertyElementID.OffsetZ,
                        PropertyElementID.transformation_matrix_mode,
                        PropertyElementID.Input00,
                        PropertyElementID.Input01,
                        PropertyElementID.Input02,
                        PropertyElementID.Input10,
                        PropertyElementID.Value,
                        PropertyElementID.CRACalibration
                    },
                    new Dictionary<PropertyID, string>
                    {
                        {PropertyID.PerspectiveCorrection, "Perspective" },
                        {PropertyID.Vingetting, "Vingetting" },
                        {PropertyID.Equalize, "Equalize" },
                        {PropertyID.WarpPerspective, "WarpPerspective" },
                        {PropertyID.CRACorrection, "CRACorrection" }
                    });
            }
        }

        /// <summary>
        /// Builds a property menu view and its dialog controller and links them both ways before
        /// Reset fills the ribbon group; descriptions are turned off for these menus.
        /// </summary>
        private void AddGenericPropertyMenu(string tab, string ribbonGroup, PropertyID[] propertyIDs, PropertyElementID[] elementIDs, Dictionary<PropertyID, string> customGroups)
        {
            var view = new GenericPropertyMenuView(Model.Device, this, tab, ribbonGroup, propertyIDs, elementIDs, customGroups);
            var controller = new PropertyDialogDesign.PropertyDialogController(view, Model.Device);
            view.Controller = controller;
            controller.DescriptionEnabled = false;
            view.Reset();
        }

        /// <summary>
        /// Millisecond timestamp of the last forced collection in Device_ImageReady; 0 means none
        /// yet.
        /// </summary>
        private long gcTimer = 0;

        /// <summary>
        /// Names of ribbon tabs and groups in the view, passed to AddMenuButton, ClearMenu,
        /// SetMenuEnabled and related calls.
        /// </summary>
        public static class MenuIDs
        {
            public static string Tab_Filter = "ribbonPanelFilter";
            public static string Tab_Capture = "ribbonPanelCapture";
            public static string Tab_Device = "ribbonTabDevice";
            public static string Group_Settings = "ribbonBarDeviceSettings2";
            public static string Group_Properties = "ribbonBarDeviceProperties";
            public static string Group_Filterproperties = "ribbonBarFilterItems";
        }
    }
}
