namespace ImageSource
{
    /// <summary>
    /// Display name of a property: the text of key PropertyIDStr_&lt;id&gt; in Localization, or
    /// the id's own name when there is no such text.
    /// </summary>
    public static class PropertyIDExtensions
    {
        public static string ToFriendlyString(this PropertyID id)
        {
            var text = Localization.ResourceManager.GetString("PropertyIDStr_" + id);
            return string.IsNullOrEmpty(text) ? id.ToString() : text;
        }
    }
}
