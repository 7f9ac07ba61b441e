namespace PluginInterface
{
    /// <summary> A text in the program's menu. </summary>
    public interface IMenuLabel
    {
        /// <summary> Gets or sets the text. </summary>
        string Text { get; set; }
    }
}
