using System;

namespace ICCapture.Net
{
    /// <summary>
    /// Thrown when an image is to be saved under a file extension no encoder is known for.
    /// </summary>
    public class UnknownImageFormatException : Exception
    {
        public UnknownImageFormatException() : base() { }

        public UnknownImageFormatException(string message) : base(message) { }
    }
}
