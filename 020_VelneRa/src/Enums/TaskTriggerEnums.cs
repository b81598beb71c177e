using System;

namespace VelneRa.Enums
{
    /// <summary>
    /// The trigger flags without a reference to the Task Scheduler library. The values are the
    /// library's, because the trigger wrappers cast between both.
    /// </summary>
    public static class TaskTriggerEnums
    {
        [Flags]
        public enum DaysOfTheWeek : short
        {
            Sunday = 0x1,
            Monday = 0x2,
            Tuesday = 0x4,
            Wednesday = 0x8,
            Thursday = 0x10,
            Friday = 0x20,
            Saturday = 0x40,
            AllDays = 0x7F
        }

        [Flags]
        public enum WhichWeek : short
        {
            FirstWeek = 0x1,
            SecondWeek = 0x2,
            ThirdWeek = 0x4,
            FourthWeek = 0x8,
            LastWeek = 0x10,
            AllWeeks = 0x1F
        }

        [Flags]
        public enum MonthsOfTheYear : short
        {
            January = 0x1,
            February = 0x2,
            March = 0x4,
            April = 0x8,
            May = 0x10,
            June = 0x20,
            July = 0x40,
            August = 0x80,
            September = 0x100,
            October = 0x200,
            November = 0x400,
            December = 0x800,
            AllMonths = 0xFFF
        }
    }
}
