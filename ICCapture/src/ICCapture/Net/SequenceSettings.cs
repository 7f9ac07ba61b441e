using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ICCapture.Net
{
    /// <summary>
    /// Settings of the image sequence (timed snapping), stored in sequence.xml. The constructor
    /// leaves Version unset and Attributes empty: the model fills both for new settings, and the
    /// XML reader appends the stored attributes to the list.
    /// </summary>
    public class SequenceSettings
    {
        public string Version { get; set; }
        public List<SequenceSettingsAttribute> Attributes { get; set; } = new List<SequenceSettingsAttribute>();
        public Keys HotKey { get; set; } = Keys.None;
        public int JpegQuality { get; set; } = 90;
        public int IntervallMinutes { get; set; } = 0;
        public int IntervallSeconds { get; set; } = 10;
        public bool EndAfterFramesEnabled { get; set; } = false;
        public int EndAfterFrames { get; set; } = 10;
        public bool EndAfterIntervallEnabled { get; set; } = false;
        public int EndAfterMinutes { get; set; } = 1;
        public int EndAfterSeconds { get; set; } = 0;
        public string FilenamePrefix { get; set; } = "image";
        public string TargetDir { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        public ImageFileFormat ImageFormat { get; set; } = ImageFileFormat.Jpeg;
    }
}
