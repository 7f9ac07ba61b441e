using System.Collections.Generic;
using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// Frame averaging over the last BufferCount frames (the ImageAverage property): each frame
    /// comes out as the mean of itself and the frames before it, per byte (per 16-bit sample for
    /// Y16). A change of type or size starts the average afresh.
    /// </summary>
    [ImageTransformExport(Visible = false)]
    public class Stacking : IImageTransform
    {
        private readonly Queue<byte[]> _frames = new Queue<byte[]>();
        private int[] _sum;
        private ImageType _type;
        private int _width, _height;

        public bool Enabled { get; set; }

        /// <summary>
        /// The property's separate on/off switch (its Stacking element).
        /// </summary>
        public bool StackingEnabled { get; set; }

        public int BufferCount { get; set; }

        public ImageDescriptor Transform(ImageDescriptor image, ImageTransformParameters parameters)
        {
            int count = BufferCount;
            if (count < 2)
            {
                _frames.Clear();
                return image;
            }

            var bytes = FilterUtil.GetBytes(image);
            bool wide = image.Type == ImageType.Y16;
            int samples = wide ? bytes.Length / 2 : bytes.Length;
            if (_sum == null || _type != image.Type || _width != image.Width || _height != image.Height)
            {
                _frames.Clear();
                _sum = new int[samples];
                _type = image.Type;
                _width = image.Width;
                _height = image.Height;
            }

            Add(bytes, wide, 1);
            _frames.Enqueue(bytes);
            while (_frames.Count > count)
                Add(_frames.Dequeue(), wide, -1);

            int n = _frames.Count;
            var mean = new byte[bytes.Length];
            for (int i = 0; i < samples; i++)
            {
                int v = (_sum[i] + n / 2) / n;
                if (wide)
                {
                    mean[2 * i] = (byte)v;
                    mean[2 * i + 1] = (byte)(v >> 8);
                }
                else
                {
                    mean[i] = (byte)v;
                }
            }
            return FilterUtil.Create(image.Type, image.Width, image.Height, mean, image.ID);
        }

        private void Add(byte[] bytes, bool wide, int sign)
        {
            for (int i = 0; i < _sum.Length; i++)
                _sum[i] += sign * (wide ? bytes[2 * i] | bytes[2 * i + 1] << 8 : bytes[i]);
        }
    }
}
