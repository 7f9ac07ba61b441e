using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// Demosaicing of Bayer raw frames to RGB after the source's Bayer format. The image work comes in a later step;
    /// until then frames pass unchanged.
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class DeBayerFilter : IImageTransform
    {
        public bool Enabled { get; set; }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            return image;
        }
    }
}
