using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using BRARERIX.Image;
using ImageSource;
using NLua;
using NLua.Exceptions;
using PluginInterface;
using Util;

namespace PluginDrawing
{
    /// <summary>
    /// Runs a Lua drawing script: the whole script is run on every live view overlay pass and on
    /// every saved image, with the [ScriptApiFunction] methods of the script modules as its
    /// functions. A Lua error is shown in the plugin's ribbon tab and stops the script.
    /// </summary>
    public class PluginDrawing : Plugin
    {
        private struct MENU
        {
            public static string Tab = "Drawing";
            public static string Group = "Script";
        }

        /// <summary>
        /// Guards the Lua state, the modules and the frame: passes come from the UI thread (live
        /// view), the snap and the AVI writer threads, frames from the device's thread.
        /// </summary>
        private readonly object _sync = new object();

        private readonly GraphicsScriptModule _graphics;
        private readonly BaseScriptModule[] _modules;

        private Lua _lua;
        /// <summary>
        /// The loaded script; null while no script runs.
        /// </summary>
        private volatile LuaFunction _script;

        private VideoCaptureDevice _device;
        private ImageDescriptor _frame;
        private ImageData _frameData;

        IMenuButton _cmdOpen;
        IMenuLabel _lblScript;

        public PluginDrawing(IPluginContext ctx) : base(ctx)
        {
            _graphics = new GraphicsScriptModule();
            _graphics.Context = ctx;
            _modules = new BaseScriptModule[] { _graphics, new BaseGuiScriptModule() };
        }

        public override void OnLoad()
        {
            foreach (var module in _modules)
            {
                module.OnLoad();
            }

            Context.LiveViewRenderOverlay += Context_LiveViewRenderOverlay;
            Context.MouseMove += Context_MouseMove;
            Context.MouseDown += Context_MouseDown;
            Context.MouseUp += Context_MouseUp;
            Context.KeyDown += Context_KeyDown;
            Context.KeyUp += Context_KeyUp;
            Context.DeviceChanged += Context_DeviceChanged;
            AttachDevice(Context.Device);

            _cmdOpen = Context.AddMenuButton(MENU.Tab, MENU.Group, "Open script");
            _cmdOpen.Click += _cmdOpen_Click;
            _lblScript = Context.AddMenuLabel(MENU.Tab, MENU.Group, "lblScript");
            _lblScript.Text = "No script";
        }

        public override void OnClose()
        {
            Context.LiveViewRenderOverlay -= Context_LiveViewRenderOverlay;
            Context.MouseMove -= Context_MouseMove;
            Context.MouseDown -= Context_MouseDown;
            Context.MouseUp -= Context_MouseUp;
            Context.KeyDown -= Context_KeyDown;
            Context.KeyUp -= Context_KeyUp;
            Context.DeviceChanged -= Context_DeviceChanged;
            AttachDevice(null);

            lock (_sync)
            {
                StopScript();
                SetFrame(null, null);
            }
            foreach (var module in _modules)
            {
                module.OnClose();
            }
        }

        public override void SetLanguage(string lang)
        {
        }

        public override bool HasOverlay
        {
            get { return _script != null; }
        }

        /// <summary>
        /// Runs the script over a saved image.
        /// </summary>
        public override void RenderOverlay(Bitmap image)
        {
            using (var renderer = new GDIRenderer(image))
            {
                RunScript(renderer);
            }
        }

        /// <summary>
        /// Loads a script file and runs it from the next pass on, in place of the current one.
        /// </summary>
        public void LoadScript(string path)
        {
            string text = File.ReadAllText(path);
            foreach (var module in _modules)
            {
                text = module.UpdateScript(text);
            }

            lock (_sync)
            {
                StopScript();
                _lua = new Lua();
                foreach (var module in _modules)
                {
                    foreach (var method in module.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    {
                        if (Attribute.IsDefined(method, typeof(ScriptApiFunctionAttribute), true))
                        {
                            _lua.RegisterFunction(method.Name, module, method);
                        }
                    }
                }

                try
                {
                    _script = _lua.LoadString(text, Path.GetFileName(path));
                    ShowStatus(Path.GetFileName(path));
                }
                catch (LuaException e)
                {
                    ScriptFailed(e);
                }
            }
        }

        void _cmdOpen_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "Lua script (*.lua)|*.lua";
                if (dlg.ShowDialog(Context.MainForm) == DialogResult.OK)
                {
                    LoadScript(dlg.FileName);
                }
            }
        }

        private void Context_LiveViewRenderOverlay(object sender, RenderOverlayEventArgs e)
        {
            RunScript(e.Renderer);
        }

        /// <summary>
        /// One pass of the script onto the renderer.
        /// </summary>
        private void RunScript(Rendering.IRenderer renderer)
        {
            lock (_sync)
            {
                if (_script == null)
                {
                    return;
                }

                _graphics.Renderer = renderer;
                try
                {
                    _graphics.BeginRender();
                    _script.Call();
                }
                catch (LuaException e)
                {
                    ScriptFailed(e);
                }
                finally
                {
                    _graphics.Renderer = null;
                }
            }
        }

        /// <summary>
        /// Shows and logs the error and stops the script.
        /// </summary>
        private void ScriptFailed(LuaException e)
        {
            Log.WriteException(e);
            string message = e.Message;
            if (e.InnerException != null)
            {
                message += " " + e.InnerException.Message;
            }
            StopScript();
            ShowStatus("Script stopped: " + message);
        }

        private void StopScript()
        {
            if (_script != null)
            {
                _script.Dispose();
                _script = null;
            }
            if (_lua != null)
            {
                _lua.Dispose();
                _lua = null;
            }
        }

        /// <summary>
        /// Sets the ribbon label on the UI thread; errors of saved-image passes come from other
        /// threads.
        /// </summary>
        private void ShowStatus(string text)
        {
            var form = Context.MainForm;
            if (form != null && form.InvokeRequired)
            {
                form.BeginInvoke((MethodInvoker)(() => _lblScript.Text = text));
            }
            else
            {
                _lblScript.Text = text;
            }
        }

        private void Context_MouseMove(object sender, MouseEventArgs e)
        {
            _graphics._MouseX = e.X;
            _graphics._MouseY = e.Y;
        }

        private void Context_MouseDown(object sender, MouseEventArgs e)
        {
            _graphics._MouseDown |= ButtonBits(e.Button);
        }

        private void Context_MouseUp(object sender, MouseEventArgs e)
        {
            _graphics._MouseDown &= ~ButtonBits(e.Button);
        }

        /// <summary>
        /// The script's button bits: left 0x01, right 0x02, middle 0x04.
        /// </summary>
        private static int ButtonBits(MouseButtons buttons)
        {
            int bits = 0;
            if ((buttons & MouseButtons.Left) != 0) bits |= 0x01;
            if ((buttons & MouseButtons.Right) != 0) bits |= 0x02;
            if ((buttons & MouseButtons.Middle) != 0) bits |= 0x04;
            return bits;
        }

        private void Context_KeyDown(object sender, KeyEventArgs e)
        {
            _graphics._KeyStates[(int)e.KeyCode] = true;
        }

        private void Context_KeyUp(object sender, KeyEventArgs e)
        {
            _graphics._KeyStates[(int)e.KeyCode] = false;
        }

        private void Context_DeviceChanged(object sender, EventArgs e)
        {
            AttachDevice(Context.Device);
        }

        /// <summary>
        /// Takes the frames of the device, leaving the previous one.
        /// </summary>
        private void AttachDevice(VideoCaptureDevice device)
        {
            if (_device != null)
            {
                _device.ImageReady -= Device_ImageReady;
            }
            _device = device;
            if (_device != null)
            {
                _device.ImageReady += Device_ImageReady;
            }
        }

        /// <summary>
        /// Keeps an RGB32 copy of the newest frame for ReadPixel while a script runs; the
        /// device's buffer is reused for the next frame.
        /// </summary>
        private void Device_ImageReady(object sender, ImageReadyEventArgs e)
        {
            if (_script == null)
            {
                return;
            }

            ImageDescriptor frame = null;
            ImageDescriptor.CreateCopy(ImageType.RGB32, e.ImageDescriptor, ref frame, false);
            var data = frame.GetImageData(ImageLockMode.ReadOnly, false);
            lock (_sync)
            {
                SetFrame(frame, data);
            }
        }

        /// <summary>
        /// Hands the frame to the graphics module and releases the previous one.
        /// </summary>
        private void SetFrame(ImageDescriptor frame, ImageData data)
        {
            _graphics.UpdateImageData(data);
            if (_frameData != null)
            {
                _frameData.Dispose();
            }
            if (_frame != null)
            {
                _frame.Dispose();
            }
            _frame = frame;
            _frameData = data;
        }
    }
}
