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
        Win7,
        Win8,
        Win81,
        Win10,
        Win11,
        Windows7 = Win7,
        Windows10 = Win10,
        Windows11 = Win11
    }
}
