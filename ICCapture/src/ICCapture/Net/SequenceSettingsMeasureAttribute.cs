namespace ICCapture.Net
{
    /// <summary>
    /// A label text the user enters, e.g. what is being measured.
    /// </summary>
    public class SequenceSettingsMeasureAttribute : SequenceSettingsAttribute
    {
        public string Text { get; set; }

        public void Init()
        {
            Enabled = false;
            Text = string.Empty;
        }

        public override string Update(string frameNumber)
        {
            return Text;
        }
    }
}
