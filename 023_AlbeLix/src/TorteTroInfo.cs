namespace AlbeLix
{
    /// <summary>
    /// Version of the framework libraries, sent with registration requests.
    /// </summary>
    public static class TorteTroInfo
    {
        public static string VersionFormatted => typeof(TorteTroInfo).Assembly.GetName().Version.ToString(3);
    }
}
