using System;

namespace ICCapture.Net
{
    /// <summary>
    /// The current local time, in a form that is allowed in file names.
    /// </summary>
    public class SequenceSettingsTimeStampAttribute : SequenceSettingsAttribute
    {
        public TimestampMode Mode { get; set; }

        public void Init()
        {
            Enabled = true;
            Mode = TimestampMode.HH_MM_SS;
        }

        public override string Update(string frameNumber)
        {
            return DateTime.Now.ToString(Mode == TimestampMode.HH_MM_SS ? "HH-mm-ss" : "yy-MM-dd_HH-mm-ss");
        }
    }
}
