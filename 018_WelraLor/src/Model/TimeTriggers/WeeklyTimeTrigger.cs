/*
 * Holds the settings for a weekly schedule, which TaskScheduler turns into a WeeklyTrigger using
 * WeeksInterval and the WeekDays flags. IfMissedRunAsSoonAsPossible defaults to true with either
 * constructor.
 */
using WelraLor.Enum;
using WelraLor.Interface;
using System;

namespace WelraLor.Model.TimeTriggers
{
    public class WeeklyTimeTrigger : ITimeTrigger
    {
        public WeeklyTimeTrigger() { }

        public WeeklyTimeTrigger(DateTime start, short weeksInterval, WeekDay weekdays, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start = start;
            WeeksInterval = weeksInterval;
            WeekDays = weekdays;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        public DateTime Start { get; set; }
        public short WeeksInterval { get; set; }
        public WeekDay WeekDays { get; set; }

        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;
    }
}
