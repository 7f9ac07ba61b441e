using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BRARERIX.Image;
using ImageSource;

namespace ICCapture.Net
{
    /// <summary>
    /// Takes the live frames to the main window and keeps the last one for snapping. The main
    /// window registers itself as View.
    /// </summary>
    public static class FilterPipelineManager
    {
        private static readonly object _frameLock = new object();
        private static Bitmap _frame;
        private static readonly Dictionary<Tuple<PropertyID, PropertyElementID>, object> _params = new Dictionary<Tuple<PropertyID, PropertyElementID>, object>();

        public static FilterPipelineMode Mode { get; set; }

        /// <summary>
        /// The window that displays the frames; while none is registered, frames are only kept.
        /// </summary>
        public static IMainView View { get; set; }

        /// <summary>
        /// Keeps an RGB32 copy of the frame (the frame's buffer belongs to the driver) and hands
        /// the frame to the view.
        /// </summary>
        public static void UpdateView(ImageDescriptor image)
        {
            lock (_frameLock)
            {
                var previous = _frame;
                image.CreateRGB32Bitmap(ref _frame, false);
                if (previous != _frame)
                    previous?.Dispose();
            }
            if (View != null)
                View.UpdateImage(image);
        }

        /// <summary>
        /// The last displayed frame with the view's rotation and flips, as a new bitmap; null
        /// before the first frame.
        /// </summary>
        internal static Bitmap GetTransformedImage()
        {
            var transform = View.Transform;
            lock (_frameLock)
            {
                return ImageUtil.TransformBitmap(_frame, transform.Angle, transform.VFlip, transform.HFlip);
            }
        }

        /// <summary>
        /// A started task whose result (owned by the caller) is the displayed image as
        /// GetTransformedImage gives it; it fails when there is none yet.
        /// </summary>
        public static Task<Bitmap> SnapImageAsync()
        {
            return Task.Run(() => GetTransformedImage() ?? throw new InvalidOperationException(Localization.String_FailedToSnap));
        }

        /// <summary>
        /// Keeps the current value of a changed software filter property (ICFilterProperty) of the
        /// open device, for the filters' image work.
        /// </summary>
        public static void UpdateParams(PropertyUpdateEventArgs e)
        {
            var itf = MainViewModel.Instance?.Device?.FindInterface(e.PropertyID, e.ElementID, e.InterfaceID);
            if (itf == null || !(itf.Element.Property is ICFilterProperty))
                return;

            object value = null;
            if (itf is RangeInterface range)
                value = range.Value;
            else if (itf is AbsoluetValueInterface abs)
                value = abs.Value;
            else if (itf is SwitchInterface sw)
                value = sw.Switch;
            else if (itf is ListValueInterface list)
                value = list.Value;

            if (value != null)
            {
                lock (_params)
                {
                    _params[Tuple.Create(e.PropertyID, e.ElementID)] = value;
                }
            }
        }
    }
}
