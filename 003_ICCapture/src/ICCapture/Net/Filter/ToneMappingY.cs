using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// Tone mapping of mono and 16-bit (Y) frames to 8 bits. The image work comes in a later step;
    /// until then frames pass unchanged.
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class ToneMappingY : IImageTransform
    {
        public bool Enabled { get; set; }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            return image;
        }
    }
}
