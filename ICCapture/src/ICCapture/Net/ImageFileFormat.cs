namespace ICCapture.Net
{
    /// <summary>
    /// File format of the images an image sequence writes.
    /// </summary>
    public enum ImageFileFormat
    {
        Jpeg,
        Png,
        Bmp,
        Tiff
    }
}
