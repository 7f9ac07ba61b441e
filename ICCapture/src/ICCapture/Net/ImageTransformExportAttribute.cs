using System;

namespace ICCapture.Net
{
    /// <summary>
    /// Marks a filter of FilterList; Visible filters are listed in the main window's filter menu.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ImageTransformExportAttribute : Attribute
    {
        public bool Visible { get; set; }
    }
}
