/*
 * Gives the screen's horizontal DPI as a multiple of 96, measured anew on every read.
 */
using System.Drawing;

namespace Util
{
    public static class DPI
    {
        /// <summary>
        /// The screen's DPI relative to 96.
        /// </summary>
        public static float ScalingFactor
        {
            get
            {
                using (var g = Graphics.FromHwnd(System.IntPtr.Zero))
                {
                    // 144 DPI gives 1.5.
                    return g.DpiX / 96f;
                }
            }
        }
    }
}
