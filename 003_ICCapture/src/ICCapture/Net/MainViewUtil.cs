using System.Drawing;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// Helpers for the main window's menus.
    /// </summary>
    public static class MainViewUtil
    {
        /// <summary>
        /// The menu icon of the given name. Every icon is a blank placeholder for now
        /// (Properties.Resources), so this never fails.
        /// </summary>
        public static Image TryGetImage(Control owner, string name)
        {
            return Properties.Resources.Placeholder;
        }
    }
}
