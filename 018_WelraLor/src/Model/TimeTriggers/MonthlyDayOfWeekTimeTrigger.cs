/*
 * Holds the settings for a monthly schedule by weekday and week of month, which TaskScheduler
 * turns into a MonthlyDOWTrigger. Month, MonthWeek and WeekDays are combined bitwise, so several
 * months, weeks or days can be chosen together. Each All value maps to every month, week or day.
 */
using WelraLor.Enum;
using WelraLor.Interface;
using System;

namespace WelraLor.Model.TimeTriggers
{
    public class MonthlyDayOfWeekTimeTrigger : ITimeTrigger
    {
        public MonthlyDayOfWeekTimeTrigger() { }

        public MonthlyDayOfWeekTimeTrigger(DateTime start, Month month, MonthWeek monthWeek, WeekDay weekdays, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start = start;
            Month = month;
            MonthWeek = monthWeek;
            WeekDays = weekdays;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        public DateTime Start { get; set; }
        public Month Month { get; set; }
        public MonthWeek MonthWeek { get; set; }
        public WeekDay WeekDays { get; set; }

        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;
    }
}
