namespace ImageSource
{
    /// <summary>
    /// One video format of a device. Name is the device's format string, e.g. "Y800 (640x480)",
    /// which is also the value written back to select the format.
    /// </summary>
    public class VideoFormat
    {
        public VideoFormat(string name, int width, int height, int bitsPerPixel)
        {
            Name = name;
            Width = width;
            Height = height;
            BitsPerPixel = bitsPerPixel;
        }

        public string Name { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int BitsPerPixel { get; private set; }
    }
}
