using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// Frame averaging over the last BufferCount frames (the ImageAverage property). The
    /// averaging comes in a later step; until then frames pass unchanged.
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class Stacking : IImageTransform
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// The property's separate on/off switch (its Stacking element).
        /// </summary>
        public bool StackingEnabled { get; set; }

        public int BufferCount { get; set; }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            return image;
        }
    }
}
