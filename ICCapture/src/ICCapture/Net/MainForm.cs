/*
 * Builds the main window's ribbon, live view and status bar in code and passes ribbon clicks,
 * mouse and key events, moves, resizes, loading and closing to the Controller when one is set.
 * Frames arrive on any thread through UpdateImage and are copied into the live view at once. At
 * most one ShowFrame is posted to the UI thread at a time; it updates the frame rate, the
 * histogram and the debug text, then repaints. Ribbon items for device properties and plugins are
 * added, replaced, found, enabled and removed by tab and group name, and item lookups ignore
 * spaces and case. The IMainView members go through OnUi: those without a result post their work,
 * and those with a result block on Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BRARERIX.Image;
using BRARERIX.Ui;
using DevComponents.DotNetBar;
using PluginInterface;
using MenuIDs = ICCapture.Net.MainViewController.MenuIDs;

namespace ICCapture.Net
{
    /// <summary>
    /// The main window: a ribbon (Device, Capture, Filter and Help tabs, plus a tab for each
    /// tab name a plugin uses), the live view and a status bar. It passes the user's actions to
    /// the Controller. The IMainView members may be called from any thread; they do their work on
    /// the UI thread, those without a result without waiting for it (the capture and driver
    /// threads that call them may be waited for by the UI thread).
    /// </summary>
    public class MainForm : Form, IMainView
    {
        /// <summary>
        /// Culture names in the same order as the language list's items. The list's SelectedIndex
        /// indexes this array in both directions (in ShowLanguage and in the selection handler), so
        /// the items and these names must keep the same order.
        /// </summary>
        private static readonly string[] LanguageNames = { "en-US", "de-DE", "ja-JP" };

        private readonly RibbonControl _ribbon = new RibbonControl { Name = "ribbonControl" };
        private readonly LiveViewControl _liveView = new LiveViewControl { Name = "liveView", Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel _deviceInfo = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripStatusLabel _snapFileName = new ToolStripStatusLabel();
        /// <summary>
        /// Overlay panels keyed by layer number. Because the dictionary is sorted,
        /// LiveView_RenderOverlay paints them in ascending order: for example layer -1, then 0,
        /// then 5.
        /// </summary>
        private readonly SortedDictionary<int, GraphicsGui.MyPanel> _overlayLayers = new SortedDictionary<int, GraphicsGui.MyPanel>();
        private readonly MenuListButton _deviceList = new MenuListButton { Name = "Device", Text = "Device", ListWidth = 220 };
        private readonly MenuListButton _languageList = new MenuListButton { Name = "Language", Text = "Language" };
        private readonly MenuButton _deviceSettingsButton = new MenuButton { Name = "DeviceProperties", Text = "Properties" };
        private readonly MenuButton _snapButton = new MenuButton { Name = "Snap", Text = "Snap" };
        /// <summary>
        /// Device names in the same order as the device list's items, so an index into _deviceList
        /// is also an index into this list.
        /// </summary>
        private List<string> _devices = new List<string>();
        /// <summary>
        /// The open device's name, empty for none. It is kept so that UpdateDeviceList can select
        /// it again after the list is rebuilt.
        /// </summary>
        private string _currentDevice = string.Empty;
        /// <summary>
        /// Set while code changes a list's selection, so the SelectedIndexChanged handlers don't
        /// take the change as the user's choice and pass it to the Controller.
        /// </summary>
        private bool _updatingLists;
        /// <summary>
        /// Keeps ShowDeviceSelection from opening a second selection dialog while one is already
        /// showing.
        /// </summary>
        private bool _selectingDevice;
        /// <summary>
        /// 1 while a ShowFrame is posted and has not run yet. It is swapped with Interlocked
        /// because UpdateImage sets it on a capture thread and ShowFrame clears it on the UI
        /// thread.
        /// </summary>
        private int _refreshPending;
        private bool _debugOverlay;
        /// <summary>
        /// Frames painted since _frameCountStart. Once at least a second has passed, ShowFrame
        /// turns the count into _fps and starts counting again.
        /// </summary>
        private int _frameCount;
        private DateTime _frameCountStart = DateTime.Now;
        private double _fps;
        private volatile ImageTransformParameters _overlayParams;
        /// <summary>
        /// Modeless windows are kept so that later calls can bring them to the front, replace them
        /// or close them; IsDisposed tells when the user has closed one.
        /// </summary>
        private HistogramDialog _histogram;
        private SequenceTimerDialog _sequenceTimerDialog;
        private SettingsDialog _filterDialog;
        private PropertyDialog _propertyDialog;

        public MainForm()
        {
            Text = MainViewModel.ApplicationName;
            MinimumSize = new Size(900, 600);
            KeyPreview = true;

            var status = new StatusStrip();
            status.Items.Add(_deviceInfo);
            status.Items.Add(_snapFileName);
            // Docked controls are laid out from the last added to the first. The status strip and
            // ribbon therefore take their edges first, and the fill-docked live view, added before
            // them, gets the space left over.
            Controls.Add(_liveView);
            Controls.Add(_ribbon);
            Controls.Add(status);

            BuildRibbon();

            _liveView.RenderOverlay += LiveView_RenderOverlay;
            // Mouse events are passed on in live view client coordinates; the Controller can turn
            // them into frame pixels with DataPointFromWindowPoint.
            _liveView.MouseMove += (s, e) => { if (Controller != null) Controller.OnMouseMove(e); };
            _liveView.MouseClick += (s, e) => { if (Controller != null) Controller.OnMouseClick(e); };
            _liveView.MouseDoubleClick += (s, e) => { if (Controller != null) Controller.OnMouseDoubleClick(e); };
            _liveView.MouseDown += (s, e) => { if (Controller != null) Controller.OnMouseDown(e); };
            _liveView.MouseUp += (s, e) => { if (Controller != null) Controller.OnMouseUp(e); };
            LocationChanged += (s, e) => { if (Controller != null) Controller.OnLocationChanged(); };
            SizeChanged += (s, e) => { if (Controller != null) Controller.OnSizeChanged(); };

            // Frames reach the live view through the filter pipeline.
            FilterPipelineManager.View = this;
        }

        /// <summary>
        /// The controller the window passes the user's actions to.
        /// </summary>
        public IMainViewController Controller { get; set; }

        /// <summary>
        /// The window's ribbon, whose tab pages are RibbonTabItems.
        /// </summary>
        public RibbonControl Ribbon
        {
            get { return _ribbon; }
        }

        /// <summary>
        /// The group names taken from MenuIDs are the names the Controller and plugins later pass
        /// to GetBar and FindBar, so they must stay equal to what those callers use.
        /// </summary>
        private void BuildRibbon()
        {
            var device = AddTab("ribbonTabDevice", "ribbonPanelDevice", "Device");
            var deviceBar = AddBar(device, "ribbonBarDevice", "Device");
            deviceBar.Items.Add(_deviceList);
            deviceBar.Items.Add(_deviceSettingsButton);
            AddBar(device, MenuIDs.Group_Settings, "Settings");
            AddBar(device, MenuIDs.Group_Properties, "Properties");
            _deviceList.Image = MainViewUtil.TryGetImage(this, "Device");
            _deviceList.SelectedIndexChanged += (s, e) =>
            {
                // Skips selections made by UpdateDevice and UpdateDeviceList. The chosen item's
                // text is the device name as UpdateDeviceList listed it.
                if (!_updatingLists && _deviceList.SelectedItem != null && Controller != null)
                    Controller.OnDeviceChange(_deviceList.SelectedItem.ToString());
            };
            // The properties button opens the dialog directly, not through the Controller.
            MakeButton(_deviceSettingsButton, "DeviceProperties", ShowpropertyDialog);

            var capture = AddTab("ribbonTabCapture", MenuIDs.Tab_Capture, "Capture");
            var snapBar = AddBar(capture, "ribbonBarSnap", "Image");
            snapBar.Items.Add(MakeButton(_snapButton, "Snap", () => { if (Controller != null) Controller.OnSnapImage(); }));
            snapBar.Items.Add(MakeButton(new MenuButton { Name = "Histogram", Text = "Histogram" }, "Histogram", ShowHistogram));
            var sequenceBar = AddBar(capture, "ribbonBarSequence", "Sequence");
            sequenceBar.Items.Add(MakeButton(new MenuButton { Name = "SnapToSequence", Text = "Snap to sequence" }, "SnapToSequence", () => { if (Controller != null) Controller.SaveToSequence(); }));
            sequenceBar.Items.Add(MakeButton(new MenuButton { Name = "SequenceTimer", Text = "Timer" }, "SequenceTimer", () => { if (Controller != null) Controller.ShowSequenceTimerDialog(); }));
            sequenceBar.Items.Add(MakeButton(new MenuButton { Name = "SequenceSettings", Text = "Settings" }, "SequenceSettings", () => { if (Controller != null) Controller.ShowSequenceSettingsDialog(); }));
            var viewBar = AddBar(capture, "ribbonBarView", "View");
            // Rotate left adds 270 instead of subtracting 90 so the angle stays positive; Turn
            // then reduces it modulo 360, so 90 + 270 = 360 becomes 0.
            viewBar.Items.Add(MakeButton(new MenuButton { Name = "RotateLeft", Text = "Rotate left" }, "RotateLeft", () => Turn(_liveView.Angle + 270, _liveView.VFlip, _liveView.HFlip)));
            viewBar.Items.Add(MakeButton(new MenuButton { Name = "RotateRight", Text = "Rotate right" }, "RotateRight", () => Turn(_liveView.Angle + 90, _liveView.VFlip, _liveView.HFlip)));
            // A flip toggles one flag and keeps the angle. The live view mirrors after it turns,
            // so at 90 degrees a horizontal flip mirrors the turned picture left to right.
            viewBar.Items.Add(MakeButton(new MenuButton { Name = "FlipHorizontal", Text = "Flip horizontal" }, "FlipHorizontal", () => Turn(_liveView.Angle, _liveView.VFlip, !_liveView.HFlip)));
            viewBar.Items.Add(MakeButton(new MenuButton { Name = "FlipVertical", Text = "Flip vertical" }, "FlipVertical", () => Turn(_liveView.Angle, !_liveView.VFlip, _liveView.HFlip)));

            var filter = AddTab("ribbonTabFilter", MenuIDs.Tab_Filter, "Filter");
            AddBar(filter, "ribbonBarFilters", "Filters");
            AddBar(filter, MenuIDs.Group_Filterproperties, "Filter properties");

            var help = AddTab("ribbonTabHelp", "ribbonPanelHelp", "Help");
            AddBar(help, "ribbonBarLanguage", "Language").Items.Add(_languageList);
            AddBar(help, "ribbonBarHelp", "Help").Items.Add(MakeButton(new MenuButton { Name = "Help", Text = "Help" }, "Help", () => { if (Controller != null) Controller.OnShowHelp(); }));
            _languageList.Image = MainViewUtil.TryGetImage(this, "Language");
            // The items are the cultures' native names, in the order of LanguageNames.
            _languageList.Items.AddRange(LanguageNames.Select(n => (object)CultureInfo.GetCultureInfo(n).NativeName).ToArray());
            // The current language is selected before the handler is attached, so this first
            // selection never reaches the Controller.
            ShowLanguage();
            _languageList.SelectedIndexChanged += (s, e) =>
            {
                // Returns on a selection made by code and on a cleared selection (-1); the -1
                // would otherwise index LanguageNames out of range.
                if (_updatingLists || _languageList.SelectedIndex < 0)
                    return;
                if (Controller != null)
                    Controller.OnSetLanguage(CultureInfo.GetCultureInfo(LanguageNames[_languageList.SelectedIndex]));
                // Shows the language in use again when the user did not restart.
                if (!IsDisposed)
                    ShowLanguage();
            };
        }

        /// <summary>
        /// Selects the language of the user interface in the language list.
        /// </summary>
        private void ShowLanguage()
        {
            // An exact culture name is tried first, such as de-DE. If there is none, any entry of
            // the same language is taken, so de-AT selects de-DE. If neither matches,
            // SelectedIndex stays -1 and no language is shown as selected.
            var culture = Thread.CurrentThread.CurrentUICulture;
            _updatingLists = true;
            _languageList.SelectedIndex = Array.FindIndex(LanguageNames, n => n == culture.Name);
            if (_languageList.SelectedIndex < 0)
                _languageList.SelectedIndex = Array.FindIndex(LanguageNames, n => n.StartsWith(culture.TwoLetterISOLanguageName + "-"));
            _updatingLists = false;
        }

        private MenuButton MakeButton(MenuButton button, string imageName, Action click)
        {
            button.Image = MainViewUtil.TryGetImage(this, imageName);
            button.Click += (s, e) => click();
            return button;
        }

        private RibbonTabItem AddTab(string name, string panelName, string text)
        {
            // The panel has its own name. FindTab accepts the tab name, the panel name or the
            // text, so callers may use any of the three.
            var tab = new RibbonTabItem { Name = name, Text = text, Panel = new RibbonPanel { Name = panelName } };
            _ribbon.TabPages.Add(tab);
            return tab;
        }

        private static RibbonBar AddBar(RibbonTabItem tab, string name, string text)
        {
            var bar = new RibbonBar { Name = name, Text = text };
            tab.Panel.Controls.Add(bar);
            return bar;
        }

        private IEnumerable<RibbonTabItem> Tabs
        {
            get { return _ribbon.TabPages.OfType<RibbonTabItem>(); }
        }

        private static IEnumerable<RibbonBar> Bars(RibbonTabItem tab)
        {
            return tab.Panel.Controls.OfType<RibbonBar>();
        }

        /// <summary>
        /// The tab whose name, panel name or text is the given name, or null.
        /// </summary>
        private RibbonTabItem FindTab(string name)
        {
            return Tabs.FirstOrDefault(t => t.Name == name || t.Panel.Name == name || t.Text == name);
        }

        private RibbonBar FindBar(string tabName, string groupName)
        {
            var tab = FindTab(tabName);
            // Groups match by name or by text, and only within the first tab found for tabName.
            return tab == null ? null : Bars(tab).FirstOrDefault(b => b.Name == groupName || b.Text == groupName);
        }

        /// <summary>
        /// The group, made (with its tab) when there is none of that name.
        /// </summary>
        private RibbonBar GetBar(string tabName, string groupName)
        {
            // A missing tab is made with the given name as its name, panel name and text, so a
            // plugin's tab name becomes its caption and finds the tab again later.
            var tab = FindTab(tabName) ?? AddTab(tabName, tabName, tabName);
            // A tab that was just made has no groups, so FindBar returns null and the group is
            // added to it.
            return FindBar(tabName, groupName) ?? AddBar(tab, groupName, groupName);
        }

        private static IEnumerable<BaseItem> WithSubItems(IEnumerable<BaseItem> items)
        {
            // Flattens the items depth first, each item before its sub-items, so searches also
            // reach entries nested in drop-downs.
            return items.SelectMany(i => new[] { i }.Concat(WithSubItems(i.SubItems)));
        }

        /// <summary>
        /// Item names are compared without spaces and case, so a PropertyID name ("VideoFormat")
        /// finds the item made with its friendly name ("Video Format").
        /// </summary>
        private static string NameKey(string name)
        {
            // Null becomes empty, so a null name matches items whose names are empty or only
            // whitespace; for example "Video Format" and "videoformat" both give "videoformat".
            return new string((name ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
        }

        private IEnumerable<BaseItem> FindItems(string name)
        {
            var key = NameKey(name);
            // ToList takes a snapshot, so callers such as RemoveMenuItem can remove items from
            // their owners while they loop over the result.
            return WithSubItems(Tabs.SelectMany(Bars).SelectMany(b => b.Items)).Where(i => NameKey(i.Name) == key).ToList();
        }

        /// <summary>
        /// Puts the item into the group, in place of an item of the same name.
        /// </summary>
        private T AddItem<T>(string tabName, string groupName, string controlName, T item) where T : BaseItem
        {
            // Runs synchronously on the UI thread through OnUi<T>, so the caller gets the placed
            // item back; once the window is disposed it gets null.
            return OnUi(() =>
            {
                var bar = GetBar(tabName, groupName);
                item.Name = controlName;
                // Name and text both become controlName. The group's indexer looks items up by
                // Name, which is how a later call with the same name finds and replaces this item.
                item.Text = controlName;
                var old = bar.Items[controlName];
                if (old != null)
                    bar.Items[bar.Items.IndexOf(old)] = item;
                else
                    bar.Items.Add(item);
                return item;
            });
        }

        /// <summary>
        /// Runs the action on the UI thread: at once when called there, else posted without
        /// waiting. Nothing is run once the window is gone.
        /// </summary>
        private void OnUi(Action action)
        {
            // On the UI thread the action runs before OnUi returns. From other threads it runs
            // later, so the caller can't rely on its effect having happened yet.
            if (!InvokeRequired)
            {
                if (!IsDisposed)
                    action();
                return;
            }
            try
            {
                // BeginInvoke needs the window's handle and throws InvalidOperationException when
                // there is none; swallowing it makes late calls from other threads do nothing.
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The window was closed meanwhile.
            }
        }

        /// <summary>
        /// Runs the function on the UI thread and returns its result; the default once the
        /// window is gone.
        /// </summary>
        private T OnUi<T>(Func<T> func)
        {
            // From another thread this blocks until the UI thread has run func, so a UI thread
            // that is waiting for that caller would never run it; this is why the members without
            // a result use the posting overload.
            if (IsDisposed)
                return default(T);
            if (!InvokeRequired)
                return func();
            // An exception thrown by func on the UI thread comes back out of Invoke on the calling
            // thread.
            return (T)Invoke(func);
        }

        private void Turn(float angle, bool vflip, bool hflip)
        {
            // The modulo keeps repeated turns within a full circle: 270 + 90 = 360 gives 0, and
            // 180 + 270 = 450 gives 90.
            _liveView.SetTransform(angle % 360, vflip, hflip);
            if (Controller != null)
                Controller.OnTransformChanged();
        }

        private void LiveView_RenderOverlay(object sender, RenderOverlayEventArgs e)
        {
            // The layers paint first, in ascending key order, and the Controller's overlay is
            // drawn after them, on top.
            foreach (var layer in _overlayLayers.Values)
                layer.OnPaint(e.Renderer);
            if (Controller != null)
                Controller.OnRenderOverlay(e);
        }

        /// <summary>
        /// Paints the last frame set by UpdateImage, counts it for the debug overlay and gives it
        /// to an open histogram.
        /// </summary>
        private void ShowFrame()
        {
            // Cleared first, so a frame set while this method runs posts a new ShowFrame instead
            // of being missed.
            Interlocked.Exchange(ref _refreshPending, 0);
            _frameCount++;
            var seconds = (DateTime.Now - _frameCountStart).TotalSeconds;
            // The rate is measured over spans of at least one second: 45 frames in 1.5 s give 30.0
            // fps. Only painted frames are counted, so frames that UpdateImage let replace each
            // other don't raise it.
            if (seconds >= 1)
            {
                _fps = _frameCount / seconds;
                _frameCount = 0;
                _frameCountStart = DateTime.Now;
            }
            if (_histogram != null && !_histogram.IsDisposed)
            {
                // The histogram reads the frame inside UseFrame's lock, so SetFrame can't dispose
                // it meanwhile; the wrapping descriptor is disposed before the lock is released.
                _liveView.UseFrame(frame =>
                {
                    if (frame != null)
                    {
                        using (var image = new ImageDescriptor(frame))
                            _histogram.UpdateData(image);
                    }
                });
            }
            // The text is also set under the lock while it reads the frame size. It becomes null
            // when the debug overlay is off or no frame has arrived yet.
            _liveView.UseFrame(frame => _liveView.DebugText = _debugOverlay && frame != null
                ? string.Format("{0}x{1}  {2:0.0} fps", frame.Width, frame.Height, _fps) : null);
            // Invalidate only schedules OnPaint; the frame drawn is whichever one SetFrame stored
            // last before the paint runs.
            _liveView.Invalidate();
        }

        private void ShowHistogram()
        {
            // There is one histogram window at a time: a closed one is replaced, and an open one
            // is only activated.
            if (_histogram == null || _histogram.IsDisposed)
            {
                _histogram = new HistogramDialog();
                _histogram.Show(this);
            }
            _histogram.Activate();
        }

        private void ShowDeviceSelection()
        {
            if (_selectingDevice || IsDisposed)
                return;
            _selectingDevice = true;
            string device = null;
            // ShowDialog runs a nested message loop, and _selectingDevice stays set for as long as
            // it runs.
            using (var dialog = new DeviceSelectDialog(_devices))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    device = dialog.SelectedDevice;
            }
            _selectingDevice = false;
            // When the user cancels, device stays null and no change is requested.
            if (device != null && Controller != null)
                Controller.OnDeviceChange(device);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The Controller's load work runs after base.OnLoad has raised the Load event.
            if (Controller != null)
                Controller.OnFormLoad();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // base.OnFormClosing raises FormClosing first, so the Controller is told only when no
            // handler cancelled the close.
            if (!e.Cancel && Controller != null)
                Controller.OnFormClose();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The window is unregistered only while it is still the registered view, so a closed
            // window stops getting frames without clearing another window's registration.
            if (FilterPipelineManager.View == this)
                FilterPipelineManager.View = null;
            base.OnFormClosed(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // F1 requests help and then also goes to Controller.OnKeyDown like any other key.
            // KeyPreview lets the form see keys before the focused control does.
            if (e.KeyCode == Keys.F1 && Controller != null)
                Controller.OnShowHelp();
            if (Controller != null)
                Controller.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (Controller != null)
                Controller.OnKeyUp(e);
        }

        #region IMainView

        /// <summary>
        /// Starts counting the frame rate of the debug overlay anew.
        /// </summary>
        public void ResetProfiler()
        {
            // Posted to the UI thread because ShowFrame reads and writes these fields there.
            OnUi(() =>
            {
                _frameCount = 0;
                _frameCountStart = DateTime.Now;
            });
        }

        /// <summary>
        /// Shows the frame size and rate over the live view.
        /// </summary>
        public bool DebugOverlayEnabled
        {
            get { return _debugOverlay; }
            // The write is posted, so a read right after a set from another thread may still
            // return the old value.
            set { OnUi(() => _debugOverlay = value); }
        }

        /// <summary>
        /// A new Transform with the live view's rotation and flips (read on any thread, e.g. by
        /// the snap); setting it changes them.
        /// </summary>
        public Transform Transform
        {
            // A new object is built from the live view's current values on each read, so changing
            // the returned Transform changes nothing.
            get { return new Transform { Angle = _liveView.Angle, VFlip = _liveView.VFlip, HFlip = _liveView.HFlip }; }
            // Unlike the ribbon's turn buttons, setting this doesn't call
            // Controller.OnTransformChanged.
            set { OnUi(() => _liveView.SetTransform(value.Angle, value.VFlip, value.HFlip)); }
        }

        public void SetLiveViewTransform(int angle, bool vflip, bool hflip)
        {
            OnUi(() => _liveView.SetTransform(angle, vflip, hflip));
        }

        // The point mappings and the size only read the live view's state, so any thread may ask.
        public PointF WindowPointFromDataPoint(PointF p)
        {
            return _liveView.WindowPointFromDataPoint(p);
        }

        public PointF DataPointFromWindowPoint(PointF p)
        {
            return _liveView.DataPointFromWindowPoint(p);
        }

        public Size LiveViewSize
        {
            get { return _liveView.ClientSize; }
        }

        public Control LiveView
        {
            get { return _liveView; }
        }

        public void StopPreview()
        {
            // StopPreview only repaints and keeps the last frame; StartPreview clears the message
            // so the frames are painted again.
            OnUi(() => _liveView.Invalidate());
        }

        public void StartPreview()
        {
            OnUi(() => _liveView.Message = null);
        }

        public void OnLiveViewError(string message)
        {
            // While a message is set, the live view shows it instead of the frame; new frames are
            // still stored.
            OnUi(() => _liveView.Message = message);
        }

        public void UpdateOverlayParams(ImageTransformParameters param)
        {
            _overlayParams = param;
        }

        /// <summary>
        /// Copies the frame at once (its buffer belongs to the driver) and paints it on the UI
        /// thread; frames that come faster than the window paints replace each other.
        /// </summary>
        public void UpdateImage(ImageDescriptor image)
        {
            // Checked before the copy, so frames that arrive during shutdown are dropped.
            if (IsDisposed)
                return;
            // The copy is made on the calling thread while the driver's buffer is still valid.
            _liveView.SetFrame(image);
            // Only the call that changes the flag from 0 to 1 posts ShowFrame. If three frames
            // arrive before the UI thread runs, one ShowFrame is posted and it paints the third.
            if (Interlocked.Exchange(ref _refreshPending, 1) == 0)
                OnUi(ShowFrame);
        }

        public bool SnapButtonEnabled
        {
            // Read on the calling thread without marshalling; only the set is posted to the UI
            // thread.
            get { return _snapButton.Enabled; }
            set { OnUi(() => _snapButton.Enabled = value); }
        }

        public bool DeviceSettingsButtonEnabled
        {
            get { return _deviceSettingsButton.Enabled; }
            set { OnUi(() => _deviceSettingsButton.Enabled = value); }
        }

        public void UpdateSnapFileName(string name)
        {
            OnUi(() => _snapFileName.Text = name);
        }

        /// <summary>
        /// Shows the open device (its unique name; empty for none) in the device list.
        /// </summary>
        public void UpdateDevice(string name)
        {
            OnUi(() =>
            {
                _currentDevice = name ?? string.Empty;
                _updatingLists = true;
                // IndexOf gives -1 for a name that isn't listed, which clears the selection;
                // _updatingLists keeps this from reaching Controller.OnDeviceChange.
                _deviceList.SelectedIndex = _devices.IndexOf(_currentDevice);
                _updatingLists = false;
            });
        }

        public void UpdateDeviceInfo(string device, string videoformat, string framerate)
        {
            // An empty framerate leaves the last field blank instead of showing a bare "fps". For
            // example, ("Cam", "640x480", "30") shows "Cam   640x480   30 fps".
            OnUi(() => _deviceInfo.Text = string.IsNullOrEmpty(device) ? "No device"
                : string.Format("{0}   {1}   {2}", device, videoformat, string.IsNullOrEmpty(framerate) ? string.Empty : framerate + " fps"));
        }

        /// <summary>
        /// Asks which device to open, once the window has shown, and opens the chosen one.
        /// </summary>
        public void SelectDevice()
        {
            // Before the handle exists the call is dropped. BeginInvoke defers the dialog until
            // the message being handled now is finished.
            if (IsHandleCreated)
                BeginInvoke((Action)ShowDeviceSelection);
        }

        /// <summary>
        /// A button per filter in the Filter tab; each opens the filter's settings.
        /// </summary>
        public void SetInstalledFilters(IEnumerable<IImageTransform> filters)
        {
            // The sequence is read on the calling thread, so a deferred query isn't enumerated
            // later on the UI thread.
            var list = filters.ToList();
            OnUi(() =>
            {
                var bar = GetBar(MenuIDs.Tab_Filter, "ribbonBarFilters");
                // The Filters group is rebuilt on each call. Buttons are named after the filter's
                // type, so two filters of one type get two buttons with the same name.
                bar.Items.Clear();
                foreach (var filter in list)
                {
                    var f = filter;
                    bar.Items.Add(MakeButton(new MenuButton { Name = f.GetType().Name, Text = f.GetType().Name }, f.GetType().Name, () => ShowFilterDialog(f)));
                }
            });
        }

        public void UpdateDeviceList(IEnumerable<string> devices)
        {
            var list = devices.ToList();
            OnUi(() =>
            {
                // The list is replaced together with the items so both keep the same order; the
                // open device is selected again, or -1 if it is no longer listed.
                _devices = list;
                _updatingLists = true;
                _deviceList.Items.Clear();
                _deviceList.Items.AddRange(list.Cast<object>().ToArray());
                _deviceList.SelectedIndex = list.IndexOf(_currentDevice);
                _updatingLists = false;
            });
        }

        public void ShowFilterDialog(IImageTransform filter)
        {
            OnUi(() =>
            {
                // Closing the previous dialog first keeps at most one filter settings window open.
                // This code already runs on the UI thread, so the close happens at once.
                CloseFilterDialog();
                _filterDialog = new SettingsDialog(filter, filter.GetType().Name);
                _filterDialog.Show(this);
            });
        }

        public void CloseFilterDialog()
        {
            OnUi(() => { if (_filterDialog != null) _filterDialog.Close(); });
        }

        /// <summary>
        /// Opens the property dialog of the open device.
        /// </summary>
        public void ShowpropertyDialog()
        {
            OnUi(() =>
            {
                // Does nothing unless a device is open and valid.
                var device = MainViewModel.Instance == null ? null : MainViewModel.Instance.Device;
                if (device == null || !device.DeviceValid)
                    return;
                // The dialog and its controller are built once and reused while the dialog exists,
                // even when it is hidden; ClosePropertyDialog drops it so the next call builds a
                // new one.
                if (_propertyDialog == null || _propertyDialog.IsDisposed)
                {
                    _propertyDialog = new PropertyDialog();
                    new PropertyDialogDesign.PropertyDialogController(_propertyDialog, device);
                    _propertyDialog.Reset();
                }
                if (!_propertyDialog.Visible)
                    _propertyDialog.Show(this);
                _propertyDialog.Activate();
            });
        }

        public void UpdatePropertyDialog()
        {
            OnUi(() => { if (_propertyDialog != null) _propertyDialog.UpdateRows(null); });
        }

        public void UpdatePropertyDialog(ImageSource.PropertyID id)
        {
            // Refreshes only the rows whose property has this ID.
            OnUi(() => { if (_propertyDialog != null) _propertyDialog.UpdateRows(row => row.Interface.Element.Property.ID == id); });
        }

        public void UpdatePropertyDialog(ImageSource.PropertyInterface itf)
        {
            OnUi(() =>
            {
                // A null interface refreshes every row. The ribbon's property page buttons are
                // refreshed with the same interface.
                if (_propertyDialog != null)
                    _propertyDialog.UpdateRows(row => itf == null || row.Interface == itf);
                foreach (var page in Tabs.SelectMany(Bars).SelectMany(b => b.Items).OfType<MenuPropertyPageButton>())
                    page.UpdateRows(itf);
            });
        }

        /// <summary>
        /// Closes the dialog; the next ShowpropertyDialog builds it for the new device.
        /// </summary>
        public void ResetPropertyDialog()
        {
            ClosePropertyDialog();
        }

        public void ClosePropertyDialog()
        {
            OnUi(() =>
            {
                if (_propertyDialog != null)
                    _propertyDialog.Close();
                // Cleared even after Close, so ShowpropertyDialog builds a new dialog instead of
                // reusing a closed one.
                _propertyDialog = null;
            });
        }

        public void CloseSequenceTimerDialog()
        {
            OnUi(() => { if (_sequenceTimerDialog != null) _sequenceTimerDialog.Close(); });
        }

        public void ShowSequenceTimerDialog(ImageSequenceProcess process)
        {
            OnUi(() =>
            {
                // Replaces any open timer dialog with one for the new process.
                CloseSequenceTimerDialog();
                _sequenceTimerDialog = new SequenceTimerDialog(process);
                _sequenceTimerDialog.Show(this);
            });
        }

        public void ShowImageImageSequenceSettings(SequenceSettings settings)
        {
            OnUi(() =>
            {
                using (var dialog = new SequenceSettingsDialog(settings))
                    dialog.ShowDialog(this);
                // Uses the OnUi<T> overload so the call blocks until the modal dialog closes; the
                // true result is thrown away.
                return true;
            });
        }

        public DialogResult ShowLangRestartDialog()
        {
            return OnUi(() => MessageBox.Show(this, "The new language is used after a restart. Restart now?",
                MainViewModel.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question));
        }

        /// <summary>
        /// fmt returns the frame size only ("WxH"); the other values are entries of the device's
        /// lists.
        /// </summary>
        public DialogResult ShowDeviceDialog(ImageSource.VideoCaptureDevice device, ref string fmt, ref string fps, ref string videoNorm, ref string inputChannel)
        {
            // A lambda can't capture ref parameters, so the values travel through this array. They
            // are written back only when the dialog returns OK.
            string[] values = { fmt, fps, videoNorm, inputChannel };
            var result = OnUi(() =>
            {
                using (var dialog = new DeviceDialog(device, values[0], values[1], values[2], values[3]))
                {
                    var r = dialog.ShowDialog(this);
                    // A new array is assigned here, and the calling thread reads it after Invoke
                    // returns.
                    values = new[] { dialog.FrameSize, dialog.Framerate, dialog.VideoNorm, dialog.InputChannel };
                    return r;
                }
            });
            if (result == DialogResult.OK)
            {
                fmt = values[0];
                fps = values[1];
                videoNorm = values[2];
                inputChannel = values[3];
            }
            return result;
        }

        public DialogResult ShowErrorMessage(string message, string caption, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            return OnUi(() => MessageBox.Show(this, message, caption, buttons));
        }

        public DialogResult ShowSaveImageDialog(ref string filename)
        {
            // Copied to a local because a lambda can't use ref parameters; on Cancel the caller's
            // filename stays unchanged.
            string name = filename;
            var result = OnUi(() =>
            {
                // The extension is added when the user types none. The filter's types are the ones
                // ImageUtil.SaveImage accepts.
                using (var dialog = new SaveFileDialog
                {
                    Filter = "JPEG image (*.jpg)|*.jpg|PNG image (*.png)|*.png|Bitmap image (*.bmp)|*.bmp|TIFF image (*.tif)|*.tif",
                    DefaultExt = "jpg",
                    AddExtension = true,
                    FileName = name
                })
                {
                    var r = dialog.ShowDialog(this);
                    name = dialog.FileName;
                    return r;
                }
            });
            if (result == DialogResult.OK)
                filename = name;
            return result;
        }

        public void RemoveMenuItem(string itemName)
        {
            OnUi(() =>
            {
                foreach (var item in FindItems(itemName))
                {
                    // Items without an owner are left in place.
                    if (item.Owner != null)
                        item.Owner.Remove(item);
                }
            });
        }

        public void SetMenuItemEnabled(string itemName, bool enabled)
        {
            OnUi(() =>
            {
                foreach (var item in FindItems(itemName))
                    item.Enabled = enabled;
            });
        }

        /// <summary>
        /// Enables or disables a tab (found by its name, panel name or text) or a group.
        /// </summary>
        public void SetMenuEnabled(string itemName, bool enabled)
        {
            OnUi(() =>
            {
                var tab = FindTab(itemName);
                if (tab != null)
                    tab.Enabled = enabled;
                // Groups match here by name only, not by text as in FindBar, and matching groups
                // in all tabs change.
                foreach (var bar in Tabs.SelectMany(Bars).Where(b => b.Name == itemName))
                    bar.Enabled = enabled;
            });
        }

        public void ClearMenu(string tabName, string groupName)
        {
            OnUi(() =>
            {
                var bar = FindBar(tabName, groupName);
                if (bar != null)
                    bar.Items.Clear();
            });
        }

        public Panel GetMenuPanel(string tabName, string groupName, string controlName)
        {
            return OnUi(() =>
            {
                var bar = FindBar(tabName, groupName);
                // Returns null when the group or item is missing or the item doesn't host a Panel;
                // nothing is created.
                var item = bar == null ? null : bar.Items[controlName];
                return item == null ? null : item.Control as Panel;
            });
        }

        public Panel AddMenuPanel(string tabName, string groupName, string controlName)
        {
            // An item of the same name is replaced, so each call gives a new, empty 160 by 80
            // panel.
            return (Panel)AddItem(tabName, groupName, controlName, new MenuControlItem(new Panel { Size = new Size(160, 80) })).Control;
        }

        /// <summary>
        /// The item of that name in the group; one of type T is made there when the name is
        /// free. Null when the item has another type.
        /// </summary>
        public T GetMenuControl<T>(string tabName, string groupName, string controlName) where T : BaseItem
        {
            return OnUi(() =>
            {
                // GetBar makes the tab and group when they are missing. An existing item of
                // another type gives null and is not replaced.
                var item = GetBar(tabName, groupName).Items[controlName];
                if (item == null)
                    item = AddItem(tabName, groupName, controlName, (T)Activator.CreateInstance(typeof(T)));
                return item as T;
            });
        }

        public IMenuTextBox AddMenuTextBox(string tabName, string groupName, string controlName)
        {
            // Like the other Add methods, this replaces an item of the same name in the group and
            // returns null once the window is disposed.
            return AddItem(tabName, groupName, controlName, new MenuTextBox());
        }

        public IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuLabel());
        }

        /// <summary>
        /// A new, empty list button; it replaces an item of the same name.
        /// </summary>
        public IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuListButton());
        }

        public MenuAbsoluteSliderButton AddMenuButtonAbsoluteSlider(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuAbsoluteSliderButton());
        }

        public MenuSliderButton AddMenuButtonSlider(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuSliderButton());
        }

        public IMenuButton AddMenuButton(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuButton());
        }

        public IMenuComboBox AddMenuComboBox(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuComboBox());
        }

        public IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuContainer());
        }

        public IMenuCheckBox AddMenuCheckBox(string tabName, string groupName, string controlName)
        {
            return AddItem(tabName, groupName, controlName, new MenuCheckBox());
        }

        /// <summary>
        /// The overlay panel of the layer, made on first use; layers paint in their order before
        /// the plugins' overlays.
        /// </summary>
        public GraphicsGui.MyPanel AddLiveViewOverlayLayer(int layer)
        {
            return OnUi(() =>
            {
                GraphicsGui.MyPanel panel;
                // A layer's panel is kept once it is made, so repeated calls with the same number
                // return the same panel.
                if (!_overlayLayers.TryGetValue(layer, out panel))
                {
                    panel = new GraphicsGui.MyPanel();
                    _overlayLayers.Add(layer, panel);
                }
                return panel;
            });
        }

        #endregion
    }
}
