namespace ICCapture.Net
{
    /// <summary>
    /// Where the live frames are filtered; in CPU mode every frame runs through FilterList.
    /// </summary>
    public enum FilterPipelineMode
    {
        GPU,
        CPU
    }
}
