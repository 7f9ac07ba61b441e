/*
 * Sets up a GUI scripting module in which each window and control ("gadget") is an integer handle
 * that scripts create, then pass back to query, change, free or attach NLua callbacks to.
 * UpdateScript prepends a block of WINDOW_* constant assignments to the script text, so these
 * names exist before any user code runs. Every other member is a virtual placeholder that does
 * nothing and returns 0, an empty string or false. A derived class supplies the real behaviour by
 * overriding the members it supports.
 */
using NLua;

namespace PluginDrawing
{
    class BaseGuiScriptModule : BaseScriptModule
    {
        /// <summary>
        /// The header goes in front of the script, so the constants are assigned before the first
        /// user statement runs. A script that assigns the same names later replaces these values.
        /// </summary>
        public override string UpdateScript(string script)
        {
            string header = string.Empty;

            header += "WINDOW_RESIZABLE=2\n";
            // The values are distinct powers of two, so they can be combined by addition without
            // overlapping.
            header += "WINDOW_TOOL=4\n";
            header += "WINDOW_MAXIMIZE=8\n";
            header += "WINDOW_MINIMIZE=16\n";
            // 26 is the sum of the resizable (2), maximize (8) and minimize (16) values and leaves
            // out the tool value (4).
            header += "WINDOW_DEFAULT=26\n";
            return header + script;
        }

        public override void OnLoad()
        {
        }

        public override void OnClose()
        {
        }

        /// <summary>
        /// Takes a control handle and a Lua function to run on close. In this class the call does
        /// nothing, so the function is never stored or called.
        /// </summary>
        [ScriptApiFunction()]
        public virtual void AddCloseEvent(int control, LuaFunction f)
        {
        }

        /// <summary>
        /// Creation methods return the new gadget's integer handle. In this class they all return
        /// 0, so no handle that other methods could act on is ever produced here.
        /// </summary>
        [ScriptApiFunction()]
        public virtual int CreateWindow(string text, int x, int y, int width, int height, int group, int style)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual int AddMenuButton(string tab, string group, string name)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual int CreateButton(string text, int x, int y, int width, int height, int group, int style)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual int CreateLabel(string text, int x, int y, int width, int height, int group)
        {
            return 0;
        }

        [ScriptApiFunction()]
        public virtual int CreateTextField(string text, int x, int y, int width, int height, int group)
        {
            return 0;
        }

        /// <summary>
        /// The handle returned here is what the slider setters and SliderValue below take as their
        /// gadget argument.
        /// </summary>
        [ScriptApiFunction()]
        public virtual int CreateSlider(int x, int y, int width, int height, int group)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual void SetSliderValue(int gadget, int value)
        {
        }
        [ScriptApiFunction()]
        public virtual void SetSliderRange(int gadget, int minimum, int maximum)
        {
        }
        [ScriptApiFunction()]
        public virtual int SliderValue(int gadget)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual int CreateNumericUpDown(int x, int y, int width, int height, int group)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual void SetNumericUpDownValue(int gadget, int value)
        {
        }
        [ScriptApiFunction()]
        public virtual void SetNumericUpDownRange(int gadget, int minimum, int maximum)
        {
        }
        [ScriptApiFunction()]
        public virtual int NumericUpDownValue(int gadget)
        {
            return 0;
        }
        /// <summary>
        /// Click and value-changed registrations take a control handle and a Lua function. Here
        /// they are no-ops like AddCloseEvent.
        /// </summary>
        [ScriptApiFunction()]
        public virtual void AddClickEvent(int control, LuaFunction f)
        {
        }
        [ScriptApiFunction()]
        public virtual void AddValueChanged(int control, LuaFunction f)
        {
        }

        /// <summary>
        /// From here on, each method takes a gadget handle from one of the Create methods. Nothing
        /// here checks whether that handle is valid.
        /// </summary>
        [ScriptApiFunction()]
        public virtual void FreeGadget(int gadget)
        {
        }
        [ScriptApiFunction()]
        public virtual void SetGadgetShape(int gadget, int x, int y, int width, int height)
        {
        }
        [ScriptApiFunction()]
        public virtual void SetGadgetText(int gadget, string text)
        {
        }
        [ScriptApiFunction()]
        public virtual string GadgetText(int gadget)
        {
            return string.Empty;
        }
        [ScriptApiFunction()]
        public virtual void ActivateGadget(int gadget)
        {
        }
        [ScriptApiFunction()]
        public virtual void HideGadget(int gadget)
        {
        }
        [ScriptApiFunction()]
        public virtual void ShowGadget(int gadget)
        {
        }
        [ScriptApiFunction()]
        public virtual void EnableGadget(int gadget)
        {
        }
        [ScriptApiFunction()]
        public virtual void DisableGadget(int gadget)
        {
        }

        /// <summary>
        /// Geometry and state queries return 0 or false here, whatever the handle, so a script
        /// cannot tell a hidden gadget from a missing one without an override.
        /// </summary>
        [ScriptApiFunction()]
        public virtual int GadgetX(int gadget)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual int GadgetY(int gadget)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual int GadgetWidth(int gadget)
        {
            return 0;
        }
        [ScriptApiFunction()]
        public virtual int GadgetHeight(int gadget)
        {
            return 0;
        }

        [ScriptApiFunction()]
        public virtual bool GadgetEnabled(int gadget)
        {
            return false;
        }
        [ScriptApiFunction()]
        public virtual bool GadgetVisible(int gadget)
        {
            return false;
        }
    }
}
