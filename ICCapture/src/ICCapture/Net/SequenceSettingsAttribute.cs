using System.Xml.Serialization;

namespace ICCapture.Net
{
    /// <summary>
    /// One part of a sequence file name; each enabled one adds "_" and its text after the prefix.
    /// </summary>
    [XmlInclude(typeof(SequenceSettingsIndexAttribute))]
    [XmlInclude(typeof(SequenceSettingsTimeStampAttribute))]
    [XmlInclude(typeof(SequenceSettingsMeasureAttribute))]
    public abstract class SequenceSettingsAttribute
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// The text of this part for the given frame number.
        /// </summary>
        public abstract string Update(string frameNumber);
    }
}
