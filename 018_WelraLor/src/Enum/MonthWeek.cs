using System;

namespace WelraLor.Enum
{
    /// <summary>
    /// The weeks of a month; Last is the month's last week, whether fourth or fifth.
    /// </summary>
    [Flags]
    public enum MonthWeek
    {
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Last = 16,
        All = First | Second | Third | Fourth | Last
    }
}
