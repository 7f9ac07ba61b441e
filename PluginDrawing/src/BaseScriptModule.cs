namespace PluginDrawing
{
    /// <summary>
    /// A group of script API functions. The host registers the module's [ScriptApiFunction]
    /// methods in the Lua state, passes every loaded script through UpdateScript and calls
    /// OnLoad and OnClose with the plugin.
    /// </summary>
    internal abstract class BaseScriptModule
    {
        /// <summary>
        /// Returns the script to run, e.g. with definitions the module's functions use put in
        /// front. The default returns the script unchanged.
        /// </summary>
        public virtual string UpdateScript(string script)
        {
            return script;
        }

        public abstract void OnLoad();

        public abstract void OnClose();
    }
}
