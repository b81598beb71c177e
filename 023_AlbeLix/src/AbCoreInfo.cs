namespace AlbeLix
{
    /// <summary>
    /// Version of the application framework, sent with requests and written to the log.
    /// </summary>
    public static class AbCoreInfo
    {
        public static string VersionFormatted => typeof(AbCoreInfo).Assembly.GetName().Version.ToString(3);
    }
}
