/*
 * Internal class with only an empty constructor; it holds no state and no behaviour.
 */
using CameraInfo;
using BRARERIX.Imaging;
using System.Drawing.Drawing2D;
using Util;

namespace ImageSource
{
    class SharpnessProperty
    {
        public SharpnessProperty()
        {
        }
    }
}
