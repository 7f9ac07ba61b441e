namespace PluginInterface
{
    using System;

    /// <summary> Marks a plugin factory for the PluginManager. </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PluginExportAttribute : Attribute
    {
        /// <summary> Constructor. </summary>
        /// <param name="order"> The load order; plugins with lower numbers are loaded first. </param>
        public PluginExportAttribute(int order)
        {
            Order = order;
        }

        /// <summary> Gets the load order. </summary>
        public int Order { get; private set; }
    }
}
