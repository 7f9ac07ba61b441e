using System.Drawing;

namespace ICCapture.Net.Properties
{
    /// <summary>
    /// The program's images. The menu icons are not available, so each is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A new transparent 32x32 image.
        /// </summary>
        public static Image Placeholder
        {
            get { return new Bitmap(32, 32, System.Drawing.Imaging.PixelFormat.Format32bppArgb); }
        }
    }
}
