using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// WDR merge of the frames of a multi-frame output: each 8-bit frame (Y800, RGB24, RGB32) is
    /// merged with the one before it (the other exposure), each byte weighted by how far it is
    /// from black and white, so the well exposed parts of both win. It also works while the WDR
    /// button is on (AutoWDR.WDREnabled).
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class WdrFilter : IImageTransform
    {
        private bool _enabled;
        private byte[] _previous;

        public bool Enabled
        {
            get { return _enabled || AutoWDR.WDREnabled; }
            set { _enabled = value; }
        }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            if (image.Type != ImageType.Y800 && image.Type != ImageType.RGB24 && image.Type != ImageType.RGB32)
                return image;

            var bytes = FilterUtil.GetBytes(image);
            var previous = _previous;
            _previous = bytes;
            if (previous == null || previous.Length != bytes.Length)
                return image;

            var merged = new byte[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                int a = bytes[i], b = previous[i];
                int wa = 1 + (a < 128 ? a : 255 - a), wb = 1 + (b < 128 ? b : 255 - b);
                merged[i] = (byte)((a * wa + b * wb) / (wa + wb));
            }
            return FilterUtil.Create(image.Type, image.Width, image.Height, merged, image.ID);
        }
    }
}
