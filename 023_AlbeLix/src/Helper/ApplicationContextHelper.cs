namespace AlbeLix.Helper
{
    /// <summary>
    /// Rights of the running process; see <see cref="ApplicationHelper"/>.
    /// </summary>
    public static class ApplicationContextHelper
    {
        public static bool IsAdministrator() => ApplicationHelper.IsAdministrator();
    }
}
