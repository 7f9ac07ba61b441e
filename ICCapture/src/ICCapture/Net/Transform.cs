namespace ICCapture.Net
{
    /// <summary>
    /// Rotation (degrees, clockwise) and flips of the live view; snapped images get the same.
    /// </summary>
    public class Transform
    {
        public float Angle { get; set; }
        public bool VFlip { get; set; }
        public bool HFlip { get; set; }
    }
}
