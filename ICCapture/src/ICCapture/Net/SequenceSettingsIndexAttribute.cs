namespace ICCapture.Net
{
    /// <summary>
    /// The frame number, zero-padded to four digits so the files sort in order.
    /// </summary>
    public class SequenceSettingsIndexAttribute : SequenceSettingsAttribute
    {
        public void Init()
        {
            Enabled = true;
        }

        public override string Update(string frameNumber)
        {
            return frameNumber.PadLeft(4, '0');
        }
    }
}
