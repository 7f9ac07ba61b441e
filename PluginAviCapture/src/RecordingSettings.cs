/*
 * Holds the options for a recording and sets their defaults in the constructor. Override copies
 * every value from another instance. PluginAviCapture hands a fresh instance to the settings
 * dialog and reads back VideoFileName and Codec when the user confirms. The values are stored as
 * given and not checked.
 */
using System;
using System.IO;

namespace PluginAviCapture
{
    public class RecordingSettings
    {
        public string ContainerType
        { get; set; }

        public string Codec
        { get; set; }

        public bool Uncompressed
        { get; set; }

        public bool Unspecified
        { get; set; }

        public bool AutomatedFilenameEnabled
        { get; set; }

        public string TargetDirectory
        { get; set; }

        public string FilenamePrefix
        { get; set; }

        public bool IndexEnabled
        { get; set; }

        public int Index
        { get; set; }

        public bool TimeStampEnabled
        { get; set; }

        public int TimeStampMode
        { get; set; }

        public string VideoFileName
        { get; set; }

        public bool StopAfterTimeEnabled
        { get; set; }

        public string StopAfterTime
        { get; set; }

        public bool StopAfterFrameNumberEnabled
        { get; set; }
        
        public int StopAfterFrameNumber
        { get; set; }

        public bool CaptureOneOutOfEnabled
        { get; set; }

        public int CaptureOneOutOf
        { get; set; }
        
        /// <summary>
        /// The defaults are AVI with the DV encoder, all optional features off, and files in the
        /// user's Documents folder. The limits are still filled in, so enabling one has a starting
        /// value.
        /// </summary>
        public RecordingSettings()
        {
            // init the settings with some default values
            ContainerType = "Avi";
            Codec = "DV Video Encoder";
            Uncompressed = false;
            Unspecified = false;

            AutomatedFilenameEnabled = false;
            TargetDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            FilenamePrefix = "video";
            IndexEnabled = false;
            Index = 0;
            TimeStampEnabled = false;
            TimeStampMode = 0;

            VideoFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "video.avi");
            StopAfterTimeEnabled = false;
            // Held as text rather than a TimeSpan, so any parsing of it happens where it is used.
            StopAfterTime = "00:01:00";
            StopAfterFrameNumberEnabled = false;
            StopAfterFrameNumber = 10;
            CaptureOneOutOfEnabled = false;
            CaptureOneOutOf = 5;
        }

        /// <summary>
        /// Copies all eighteen properties, with Index as an int. A new property must be added here
        /// too, or Override will silently leave it unchanged.
        /// </summary>
        public void Override(RecordingSettings settings)
        {
            ContainerType = settings.ContainerType;
            Codec = settings.Codec;
            Uncompressed = settings.Uncompressed;
            Unspecified = settings.Unspecified;
            AutomatedFilenameEnabled = settings.AutomatedFilenameEnabled;
            TargetDirectory          = settings.TargetDirectory;
            FilenamePrefix           = settings.FilenamePrefix;
            IndexEnabled             = settings.IndexEnabled;
            Index = settings.Index;
            TimeStampEnabled         = settings.TimeStampEnabled;
            TimeStampMode = settings.TimeStampMode;
            VideoFileName = settings.VideoFileName;
            StopAfterTime = settings.StopAfterTime;
            StopAfterTimeEnabled = settings.StopAfterTimeEnabled;
            StopAfterFrameNumber     = settings.StopAfterFrameNumber;
            StopAfterFrameNumberEnabled = settings.StopAfterFrameNumberEnabled;
            CaptureOneOutOfEnabled   = settings.CaptureOneOutOfEnabled;
            CaptureOneOutOf          = settings.CaptureOneOutOf;
        }
    }
}
