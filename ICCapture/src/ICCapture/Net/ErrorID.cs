namespace ICCapture.Net
{
    /// <summary>
    /// Kind of a failure the model reports through its Error event.
    /// </summary>
    public enum ErrorID
    {
        SnapError,
        IOError,
        UnknownImageFormat,
        Unknown
    }
}
