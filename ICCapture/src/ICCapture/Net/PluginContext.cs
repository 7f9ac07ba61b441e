using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ImageSource;
using PluginInterface;

namespace ICCapture.Net
{
    /// <summary>
    /// The program as the plugins see it: the main window's menus and live view, the model's
    /// device, and the events the controller passes on.
    /// </summary>
    public class PluginContext : IPluginContext
    {
        private readonly IMainView _view;
        private readonly MainViewModel _model;
        private Bitmap _transformedImage;

        public PluginContext(IMainView view, MainViewModel model)
        {
            _view = view;
            _model = model;
        }

        public event EventHandler DeviceChange;
        public event EventHandler DeviceChanged;
        public event EventHandler<RenderOverlayEventArgs> LiveViewRenderOverlay;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        public Form MainForm
        {
            get { return (Form)_view; }
        }

        public VideoCaptureDevice Device
        {
            get { return _model.Device; }
        }

        public string ProgramPath
        {
            get { return _model.ProgramPath; }
        }

        public Size LiveViewSize
        {
            get { return _view.LiveViewSize; }
        }

        /// <summary>
        /// The context keeps the returned bitmap until the next call, which disposes it.
        /// </summary>
        public Bitmap GetTransformedImage()
        {
            var image = FilterPipelineManager.GetTransformedImage();
            if (_transformedImage != null)
                _transformedImage.Dispose();
            _transformedImage = image;
            return image;
        }

        /// <summary>
        /// The value of the open device's property with that (friendly) name: the first interface
        /// of its Value element; null if there is no such property or value.
        /// </summary>
        public object GetExternalValue(string name)
        {
            var device = _model.Device;
            if (device == null || !device.DeviceValid)
            {
                return null;
            }
            var property = device.Properties.FirstOrDefault(p => p.Name == name);
            var element = property == null ? null : property.FindElement(PropertyElementID.Value);
            var itf = element == null ? null : element.Interfaces.FirstOrDefault();
            var absolute = itf as AbsoluteValueInterface;
            if (absolute != null)
                return absolute.Value;
            var range = itf as RangeInterface;
            if (range != null)
                return range.Value;
            var sw = itf as SwitchInterface;
            if (sw != null)
                return sw.Switch;
            var list = itf as ListValueInterface;
            if (list != null)
                return list.Value;
            return null;
        }

        public PointF DataPointFromWindowPoint(PointF p)
        {
            return _view.DataPointFromWindowPoint(p);
        }

        public PointF WindowPointFromDataPoint(PointF p)
        {
            return _view.WindowPointFromDataPoint(p);
        }

        public void SetMenuEnabled(string tabName, bool enabled)
        {
            _view.SetMenuEnabled(tabName, enabled);
        }

        public IMenuButton AddMenuButton(string tabName, string groupName, string controlName)
        {
            return _view.AddMenuButton(tabName, groupName, controlName);
        }

        public IMenuLabel AddMenuLabel(string tabName, string groupName, string controlName)
        {
            return _view.AddMenuLabel(tabName, groupName, controlName);
        }

        public IMenuListButton AddMenuButtonList(string tabName, string groupName, string controlName)
        {
            return _view.AddMenuButtonList(tabName, groupName, controlName);
        }

        public IMenuContainer AddMenuContainer(string tabName, string groupName, string controlName)
        {
            return _view.AddMenuContainer(tabName, groupName, controlName);
        }

        /// <summary>
        /// Plugins read the transform through GetTransformedImage and the point mappings on each
        /// use, and IPluginContext has no event for it, so there is nothing to pass on.
        /// </summary>
        public void OnTransformChanged()
        {
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            if (MouseMove != null)
                MouseMove(this, e);
        }

        /// <summary>
        /// Plugins see the mouse through MouseMove, MouseDown and MouseUp; IPluginContext has no
        /// click event, so there is nothing to pass on.
        /// </summary>
        public void OnMouseClick(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Plugins see the mouse through MouseMove, MouseDown and MouseUp; IPluginContext has no
        /// double-click event, so there is nothing to pass on.
        /// </summary>
        public void OnMouseDoubleClick(MouseEventArgs e)
        {
        }

        public void OnMouseDown(MouseEventArgs e)
        {
            if (MouseDown != null)
                MouseDown(this, e);
        }

        public void OnMouseUp(MouseEventArgs e)
        {
            if (MouseUp != null)
                MouseUp(this, e);
        }

        public void OnRenderOverlay(RenderOverlayEventArgs e)
        {
            if (LiveViewRenderOverlay != null)
                LiveViewRenderOverlay(this, e);
        }

        public void OnKeyDown(KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(this, e);
        }

        public void OnKeyUp(KeyEventArgs e)
        {
            if (KeyUp != null)
                KeyUp(this, e);
        }

        public void OnDeviceChanged()
        {
            if (DeviceChanged != null)
                DeviceChanged(this, EventArgs.Empty);
        }

        public void OnDeviceChange()
        {
            if (DeviceChange != null)
                DeviceChange(this, EventArgs.Empty);
        }
    }
}
