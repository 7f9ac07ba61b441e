/*
 * Declares two timestamp layouts and the callbacks a main window forwards to its controller: form
 * lifecycle, snapping, device and language changes, mouse and key input, overlay rendering and the
 * sequence dialogs.
 */
using System.Globalization;
using System.Windows.Forms;
using ICCapture.Net.Properties;
using PluginInterface;
using BRARERIX.Image;

namespace ICCapture.Net
{
    /// <summary>
    /// Time of day only, or year, month and day followed by the time.
    /// </summary>
    public enum TimestampMode
    {
        HH_MM_SS,
        YY_MM_DD_HH_MM_SS
    }

    public interface IMainViewController
    {
        void OnFormLoad();
        void OnFormClose();
        void OnSnapImage();
        void OnDeviceChange(string name);
        void OnSetLanguage(string lang);
        void OnShowHelp();
        /// <summary>
        /// This overload takes a CultureInfo instead of a language name string.
        /// </summary>
        void OnSetLanguage(CultureInfo cultureInfo);
        void OnLocationChanged();
        void OnSizeChanged();
        void OnMouseMove(MouseEventArgs e);
        void OnMouseClick(MouseEventArgs e);
        void OnMouseDoubleClick(MouseEventArgs e);
        void OnMouseDown(MouseEventArgs e);
        void OnMouseUp(MouseEventArgs e);
        void OnTransformChanged();
        void OnRenderOverlay(RenderOverlayEventArgs renderer);
        void OnKeyDown(KeyEventArgs e);
        void OnKeyUp(KeyEventArgs e);

        //New Sequencing related API functions
        void SaveToSequence();
        void ShowSequenceTimerDialog();
        void ShowSequenceSettingsDialog();
    }
}
