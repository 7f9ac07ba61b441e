using System.Runtime.InteropServices;
using BRARERIX.Image;

namespace ICCapture.Net.Filter
{
    /// <summary>
    /// Copies between an image's buffer and managed arrays, for the filters' per-pixel work.
    /// </summary>
    internal static class FilterUtil
    {
        public static byte[] GetBytes(ImageDescriptor image)
        {
            using (var data = image.GetImageData(System.Drawing.Imaging.ImageLockMode.ReadOnly, false))
            {
                var bytes = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                return bytes;
            }
        }

        public static void SetBytes(ImageDescriptor image, byte[] bytes)
        {
            using (var data = image.GetImageData(System.Drawing.Imaging.ImageLockMode.WriteOnly, false))
            {
                Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            }
        }

        /// <summary>
        /// A new owned image of the type and size filled with the bytes.
        /// </summary>
        public static ImageDescriptor Create(ImageType type, int width, int height, byte[] bytes, uint id)
        {
            var image = new ImageDescriptor(type, width, height) { ID = id };
            SetBytes(image, bytes);
            return image;
        }

        public static byte Clamp(double v)
        {
            return v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)(v + 0.5);
        }
    }
}
