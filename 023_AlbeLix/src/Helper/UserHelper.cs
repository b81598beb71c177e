/*
 * Passes both user name lookups to ApplicationHelper unchanged; withoutDomain is false in each
 * unless the caller sets it.
 */
namespace AlbeLix.Helper
{
    /// <summary>
    /// User names; see <see cref="ApplicationHelper"/>.
    /// </summary>
    public static class UserHelper
    {
        public static string GetLoggedInUserName(bool withoutDomain = false) => ApplicationHelper.GetLoggedInUserName(withoutDomain);

        public static string GetUserName(bool withoutDomain = false) => ApplicationHelper.GetUserName(withoutDomain);
    }
}
