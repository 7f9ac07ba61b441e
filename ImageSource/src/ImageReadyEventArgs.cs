using System;
using BRARERIX.Image;

namespace ImageSource
{
    /// <summary>
    /// One frame from an image source. Handlers may replace the image, e.g. with a filtered copy.
    /// </summary>
    public class ImageReadyEventArgs : EventArgs
    {
        public ImageReadyEventArgs(ImageDescriptor imageDescriptor)
        {
            ImageDescriptor = imageDescriptor;
        }

        public ImageDescriptor ImageDescriptor { get; set; }
    }
}
