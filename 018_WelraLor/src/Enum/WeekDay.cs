/*
 * Weekday flags that start at Monday = 1, unlike the Sunday-first DaysOfTheWeek values.
 */
using System;

namespace WelraLor.Enum
{
    [Flags]
    public enum WeekDay
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
        All = Monday | Tuesday | Wednesday | Thursday | Friday | Saturday | Sunday
    }
}
