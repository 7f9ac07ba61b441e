using System.Collections.Generic;
using BRARERIX.Image;
using ICCapture.Net.Filter;

namespace ICCapture.Net
{
    /// <summary>
    /// The CPU filters, one instance each, applied in this order to every frame that needs them.
    /// </summary>
    public class FilterList
    {
        private static readonly List<IImageTransform> _filters = new List<IImageTransform>
        {
            new Stacking(),
            new ToneMappingY(),
            new WdrFilter(),
            new DeBayerFilter()
        };

        public static IEnumerable<IImageTransform> SupportedFilters
        {
            get { return _filters; }
        }

        /// <summary>
        /// The source of the open device, whose Bayer format and size the filters work with.
        /// </summary>
        public static ImageSource.ImageSource Source { get; private set; }

        /// <summary>
        /// Runs the enabled filters in order and returns the last result.
        /// </summary>
        public static ImageDescriptor NotifyNewImage(ImageDescriptor image, ImageTransformParameters parameters)
        {
            foreach (var filter in _filters)
            {
                if (filter.Enabled)
                    image = filter.Transform(image, parameters);
            }
            return image;
        }

        public static void SetNewImageSource(ImageSource.ImageSource source)
        {
            Source = source;
            FilterPipelineManager.ResetParams();
        }
    }
}
