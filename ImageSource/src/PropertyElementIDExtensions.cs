namespace ImageSource
{
    /// <summary>
    /// Display name of a property element: the text of key PropertyElementIDStr_&lt;id&gt; in
    /// Localization, or null when there is none, so the caller can use the device's name.
    /// </summary>
    public static class PropertyElementIDExtensions
    {
        public static string ToFriendlyString(this PropertyElementID id)
        {
            return Localization.ResourceManager.GetString("PropertyElementIDStr_" + id);
        }
    }
}
