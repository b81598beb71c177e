namespace CytaLin.Commons.Enumerations
{
    /// <summary>
    /// Log levels from the most to the least verbose; a logger writes its own level and every
    /// level after it.
    /// </summary>
    public enum CytaLinLevel
    {
        All,
        Trace,
        Debug,
        Info,
        Warning,
        Warn = Warning,
        Error,
        Fatal
    }
}
