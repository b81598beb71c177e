/*
 * The Windows releases WindowsVersionHelper tells apart; unknownVersion when none matches.
 */
namespace AlbeLix.Helper
{
    public enum WindowsVersion
    {
        unknownVersion,
        Windows7,
        Win8,
        Win81,
        Windows10,
        Windows11
    }
}
