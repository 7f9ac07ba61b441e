using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// WDR merge of the frames of a multi-frame output. The image work comes in a later step;
    /// until then frames pass unchanged.
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class WdrFilter : IImageTransform
    {
        public bool Enabled { get; set; }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            return image;
        }
    }
}
