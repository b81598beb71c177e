/*
 * Holds the settings for a monthly schedule by day number, which TaskScheduler turns into a
 * MonthlyTrigger. DaysOfMonth may be null or empty, which gives an empty day list, and the HashSet
 * keeps each day only once.
 */
using WelraLor.Enum;
using WelraLor.Interface;
using System;
using System.Collections.Generic;

namespace WelraLor.Model.TimeTriggers
{
    public class MonthlyTimeTrigger : ITimeTrigger
    {
        public MonthlyTimeTrigger() { }

        public MonthlyTimeTrigger(DateTime start, Month month, HashSet<int> daysOfMonth, bool runOnLastDayOfMonth, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start = start;
            Month = month;
            DaysOfMonth = daysOfMonth;
            RunOnLastDayOfMonth = runOnLastDayOfMonth;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        public DateTime Start { get; set; }
        public Month Month { get; set; }
        public HashSet<int> DaysOfMonth { get; set; }
        public bool RunOnLastDayOfMonth { get; set; }
        /// <summary>
        /// Defaults to true even with the parameterless constructor; TaskScheduler passes it on as
        /// StartWhenAvailable.
        /// </summary>
        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;

    }
}
