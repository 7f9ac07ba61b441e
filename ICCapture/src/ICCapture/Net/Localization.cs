/*
 * Serves the program's user interface texts as static properties, each read by its key from one
 * ResourceManager over the ICCapture.Net.Localization resources of this assembly. The manager is
 * made on first use and then reused by every property. GetString looks in the resources for the
 * current thread's UI culture and falls back to the neutral resources when a culture has no entry.
 */
using System.Resources;

namespace ICCapture.Net
{
    /// <summary>
    /// The program's texts from Localization.resx, in the current user interface language.
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// Null until the ResourceManager getter first runs; after that it holds the one manager
        /// that all text properties read through.
        /// </summary>
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                // The base name has to equal the namespace-qualified name of the embedded
                // resources; if it differs, the first GetString throws
                // MissingManifestResourceException.
                if (_resourceManager == null)
                    _resourceManager = new ResourceManager("ICCapture.Net.Localization", typeof(Localization).Assembly);
                return _resourceManager;
            }
        }

        public static string String_NoHelpFile
        {
            // Each key is a literal that equals its property name, so renaming a property and
            // renaming its resource entry go together. A key missing from the resources makes
            // GetString return null rather than throw.
            get { return ResourceManager.GetString("String_NoHelpFile"); }
        }

        public static string String_UnknownError
        {
            get { return ResourceManager.GetString("String_UnknownError"); }
        }

        public static string String_NoDeviceConnected
        {
            get { return ResourceManager.GetString("String_NoDeviceConnected"); }
        }

        public static string String_NoDevice
        {
            get { return ResourceManager.GetString("String_NoDevice"); }
        }

        public static string String_PropertyNotSupported
        {
            get { return ResourceManager.GetString("String_PropertyNotSupported"); }
        }

        public static string String_Error
        {
            get { return ResourceManager.GetString("String_Error"); }
        }

        public static string String_DeviceLost
        {
            get { return ResourceManager.GetString("String_DeviceLost"); }
        }

        public static string String_Reconnect
        {
            get { return ResourceManager.GetString("String_Reconnect"); }
        }

        public static string String_FilterListError
        {
            get { return ResourceManager.GetString("String_FilterListError"); }
        }

        public static string String_NoImagesInLiveMode
        {
            get { return ResourceManager.GetString("String_NoImagesInLiveMode"); }
        }

        public static string String_LiveViewNoImages
        {
            get { return ResourceManager.GetString("String_LiveViewNoImages"); }
        }

        public static string String_FailedToSnap
        {
            get { return ResourceManager.GetString("String_FailedToSnap"); }
        }

        public static string String_FailedToSaveImage
        {
            get { return ResourceManager.GetString("String_FailedToSaveImage"); }
        }

        public static string String_UnknownFileFormat
        {
            get { return ResourceManager.GetString("String_UnknownFileFormat"); }
        }

        /// <summary>
        /// The key is spelled exactly as this property is, and it must match the resource entry the
        /// same way.
        /// </summary>
        public static string Strin_UnknownSaveError
        {
            get { return ResourceManager.GetString("Strin_UnknownSaveError"); }
        }

        public static string String_FailedToStartLive
        {
            get { return ResourceManager.GetString("String_FailedToStartLive"); }
        }

        public static string String_FailedToRenderOverlay
        {
            get { return ResourceManager.GetString("String_FailedToRenderOverlay"); }
        }
    }
}
