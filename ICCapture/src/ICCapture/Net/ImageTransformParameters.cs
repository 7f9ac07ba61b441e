namespace ICCapture.Net
{
    /// <summary>
    /// Per-frame information passed through the filters and on to the overlay drawing.
    /// </summary>
    public class ImageTransformParameters
    {
        public ImageTransformParameters(ImageSource.ImageSource source)
        {
            Source = source;
        }

        /// <summary>
        /// The source the frame came from.
        /// </summary>
        public ImageSource.ImageSource Source { get; private set; }
    }
}
