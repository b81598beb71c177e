/*
 * Names a Windows release and its bitness; unknownVersion is the first value, 0.
 */
namespace VelneRa.Helpers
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
        Win81
    }

    public enum WindowsVersionBitness
    {
        x32bit,
        x64bit
    }
}
