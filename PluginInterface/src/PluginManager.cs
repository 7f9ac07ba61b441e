namespace PluginInterface
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Finds the plugins beside the program and runs them: Init finds the factories, OnLoad
    /// creates the plugins, DestroyInstances closes them.
    /// </summary>
    public static class PluginManager
    {
        /// <summary> The factories found by Init, in load order. </summary>
        private static IPluginFactory[] _factories = new IPluginFactory[0];
        /// <summary> The plugins; replaced as a whole, so a reader on another thread enumerates a
        /// stable array. </summary>
        private static Plugin[] _instances = new Plugin[0];
        /// <summary> The language given to new plugins. </summary>
        private static string _language;

        /// <summary> Gets a value indicating whether Init has run. </summary>
        public static bool Initialized { get; private set; }

        /// <summary> Gets the plugins created by OnLoad. </summary>
        public static IEnumerable<IPlugin> EnabledPlugins
        {
            get { return _instances; }
        }

        /// <summary>
        /// Finds the plugin factories: the classes marked [PluginExport] in the DLLs of the
        /// program's folder that reference PluginInterface, ordered by the attribute's number.
        /// DLLs that cannot be loaded are skipped.
        /// </summary>
        /// <param name="language"> The language given to the plugins. </param>
        public static void Init(string language)
        {
            _language = language;

            var factories =
                from file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                from type in GetPluginTypes(file)
                let export = type.GetCustomAttribute<PluginExportAttribute>()
                where export != null && typeof(IPluginFactory).IsAssignableFrom(type)
                orderby export.Order
                select (IPluginFactory)Activator.CreateInstance(type);

            _factories = factories.ToArray();
            Initialized = true;
        }

        /// <summary> Creates every plugin with the context, then calls its OnLoad and SetLanguage. </summary>
        /// <param name="context"> The program the plugins work in. </param>
        public static void OnLoad(IPluginContext context)
        {
            var instances = _factories.Select(f => f.Create(context)).ToArray();
            _instances = instances;
            foreach (var plugin in instances)
            {
                plugin.OnLoad();
                plugin.SetLanguage(_language);
            }
        }

        /// <summary> Gives every plugin the language the user picked. </summary>
        /// <param name="language"> The language. </param>
        public static void SetLanguage(string language)
        {
            _language = language;
            foreach (var plugin in _instances)
            {
                plugin.SetLanguage(language);
            }
        }

        /// <summary> Closes every plugin and forgets them. </summary>
        public static void DestroyInstances()
        {
            var instances = _instances;
            _instances = new Plugin[0];
            foreach (var plugin in instances)
            {
                plugin.OnClose();
            }
        }

        /// <summary> Gets the types of an assembly that references PluginInterface; none if the
        /// file references something else or does not load. </summary>
        /// <param name="file"> The assembly file. </param>
        private static Type[] GetPluginTypes(string file)
        {
            try
            {
                var assembly = Assembly.LoadFrom(file);
                var name = typeof(IPlugin).Assembly.GetName().Name;
                if (assembly.GetReferencedAssemblies().Any(a => a.Name == name))
                {
                    return assembly.GetTypes();
                }
            }
            catch (Exception)
            {
            }
            return new Type[0];
        }
    }
}
