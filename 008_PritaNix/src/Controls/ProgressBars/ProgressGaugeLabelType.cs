namespace PritaNix.Controls.ProgressBars
{
    /// <summary>
    /// Counter shows "current / overall", Percent the share done, Custom the Label text.
    /// </summary>
    public enum ProgressGaugeLabelType
    {
        Counter,
        Custom,
        Percent
    }
}
