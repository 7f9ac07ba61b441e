namespace PluginInterface
{
    /// <summary> Creates a plugin; what the PluginManager calls on a [PluginExport] class. </summary>
    public interface IPluginFactory
    {
        /// <summary> Gets the plugin's name. </summary>
        string Name { get; }

        /// <summary> Creates the plugin. </summary>
        /// <param name="context"> The program the plugin works in. </param>
        Plugin Create(IPluginContext context);
    }
}
