/*
 * Declares what a controller uses to drive the main capture window without touching its WinForms
 * controls. The caller pushes state in through Update and Set members, opens modal dialogs and
 * reads back their DialogResult; two dialogs also return values through ref strings. Menu controls
 * are addressed by a tab name, a group name and a control name, and the same triple is used to
 * add, fetch, enable or clear them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ICCapture.Net.ShaderPipeline;
using PluginInterface;
using BRARERIX.Image;
using BRARERIX.Ui;

namespace ICCapture.Net
{
    public interface IMainView
    {
        void ResetProfiler();
        bool DebugOverlayEnabled { get; set; }
        Transform Transform { get; set; }

        void SetLiveViewTransform(int angle, bool vflip, bool hflip);
        /// <summary>
        /// These two members convert points between live-view window coordinates and image data
        /// coordinates, as PointF so that fractional positions are kept.
        /// </summary>
        PointF WindowPointFromDataPoint(PointF p);
        PointF DataPointFromWindowPoint(PointF p);
        Size LiveViewSize { get; }
        Control LiveView { get; }
        void StopPreview();
        void StartPreview();
        void OnLiveViewError(string message);
        void UpdateOverlayParams(ImageTransformParameters param);
        void UpdateImage(ImageDescriptor image);
        bool SnapButtonEnabled { get; set; }
        bool DeviceSettingsButtonEnabled { get; set; }
        void UpdateSnapFileName(string name);
        void UpdateDevice(string name);
        void UpdateDeviceInfo(string device, string videoformat, string framerate);
        void SelectDevice();
        void SetInstalledFilters(IEnumerable<IImageTransform> filters);
        void UpdateDeviceList(IEnumerable<string> devices);
        void ShowFilterDialog(IImageTransform filter);
        void CloseFilterDialog();
        void ShowpropertyDialog();
        void UpdatePropertyDialog();
        void UpdatePropertyDialog(ImageSource.PropertyID id);
        void UpdatePropertyDialog(ImageSource.PropertyInterface itf);
        void ResetPropertyDialog();
        void ClosePropertyDialog();
        //new sequencing API
        void CloseSequenceTimerDialog();
        void ShowSequenceTimerDialog(ImageSequenceProcess process);
        void ShowImageImageSequenceSettings(SequenceSettings settings);
        DialogResult ShowLangRestartDialog();
        /// <summary>
        /// The four strings are ref, so the caller passes the current format, frame rate, video
        /// norm and input channel, and can read the values back after the call.
        /// </summary>
        DialogResult ShowDeviceDialog(ImageSource.VideoCaptureDevice device, ref string fmt,ref string fps, ref string videoNorm, ref string inputChannel);
        /// <summary>
        /// Buttons defaults to MessageBoxButtons.OK when it is omitted.
        /// </summary>
        DialogResult ShowErrorMessage(string message, string caption,
            MessageBoxButtons buttons = MessageBoxButtons.OK);

        /// <summary>
        /// filename is ref, so it carries a name in and can come back changed, with the
        /// DialogResult returned alongside.
        /// </summary>
        DialogResult ShowSaveImageDialog(ref string filename);

        //UI control functions
        void RemoveMenuItem(string itemName);
        void SetMenuItemEnabled(string itemName, bool enabled);
        void SetMenuEnabled(string itemName, bool enabled);
        void ClearMenu(string tabName, string groupName);
        Panel GetMenuPanel(string tabName, string groupName, string controlName);
        Panel AddMenuPanel(string tabName, string groupName, string controlName);
        /// <summary>
        /// T must derive from DotNetBar's BaseItem, so only ribbon item types can be requested this
        /// way.
        /// </summary>
        T GetMenuControl<T>(string tabName, string groupName, string controlName)
            where T : DevComponents.DotNetBar.BaseItem;

        IMenuTextBox AddMenuTextBox(string tabName, string groupName, string controlName);
        IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName);
        IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName);
        /// <summary>
        /// Unlike the other Add members, the two slider variants return concrete classes rather
        /// than interfaces.
        /// </summary>
        MenuAbsoluteSliderButton AddMenuButtonAbsoluteSlider(string tabName, string groupName,
            string controlName);
        MenuSliderButton AddMenuButtonSlider(string tabName, string groupName, string controlName);
        IMenuButton AddMenuButton(string tabName, string groupName, string controlName);
        IMenuComboBox AddMenuComboBox(string tabName, string groupName, string controlName);
        IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName);
        IMenuCheckBox AddMenuCheckBox(string tabName, string groupName, string controlName);

        GraphicsGui.MyPanel AddLiveViewOverlayLayer(int layer);
    }
}
