using System;

namespace PluginDrawing
{
    /// <summary>
    /// Help text of a script API function. It documents the function only; the host does not
    /// read it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class ScriptApiDescAttribute : Attribute
    {
        /// <summary>
        /// The help text.
        /// </summary>
        public string Text { get; set; }
    }
}
