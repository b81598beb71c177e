namespace AlbeLix.Helper
{
    public enum WindowsVersion
    {
        unknownVersion,
        Win98,
        WinME,
        WinNT,
        Win2000,
        WinXP,
        WinServer2003,
        WinVista,
        Windows7,
        Win8,
        Win81,
        Windows10,
        Windows11
    }
}
