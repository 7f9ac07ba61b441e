using BRARERIX.Image;

namespace ICCapture.Net
{
    /// <summary>
    /// A software image filter of the CPU pipeline (FilterList).
    /// </summary>
    public interface IImageTransform
    {
        bool Enabled { get; set; }

        /// <summary>
        /// Returns the filtered frame; it may be the input itself.
        /// </summary>
        ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters);
    }
}
