namespace PluginInterface
{
    using System;

    /// <summary> Creates plugins of type T by their constructor T(IPluginContext). </summary>
    /// <typeparam name="T"> The plugin type. </typeparam>
    public class PluginFactory<T> : IPluginFactory where T : Plugin
    {
        /// <summary> Constructor. </summary>
        /// <param name="name"> The plugin's name. </param>
        public PluginFactory(string name)
        {
            Name = name;
        }

        /// <summary> Gets the plugin's name. </summary>
        public string Name { get; private set; }

        /// <summary> Creates the plugin. </summary>
        /// <param name="context"> The program the plugin works in. </param>
        public Plugin Create(IPluginContext context)
        {
            return (T)Activator.CreateInstance(typeof(T), context);
        }
    }
}
