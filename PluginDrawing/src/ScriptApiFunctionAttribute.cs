using System;

namespace PluginDrawing
{
    /// <summary>
    /// Marks a script module method that the host registers as a Lua function under the
    /// method's own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class ScriptApiFunctionAttribute : Attribute
    {
    }
}
