/*
 * Declares the exported PluginFactory for PluginDrawing, built with "Drawing".
 */
using PluginInterface;

namespace PluginDrawing
{
    [PluginExport(20)]
    public class PluginDrawingFactory : PluginFactory<PluginDrawing>
    {
        public PluginDrawingFactory() : base("Drawing")
        { }
    }
}
