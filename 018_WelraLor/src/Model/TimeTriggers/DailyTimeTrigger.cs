using WelraLor.Interface;
using System;

namespace WelraLor.Model.TimeTriggers
{
    /// <summary>
    /// Runs every daysInterval days at the time of start, e.g. 1 runs every day.
    /// </summary>
    public class DailyTimeTrigger : ITimeTrigger
    {
        public DailyTimeTrigger() { }

        public DailyTimeTrigger(DateTime start, short daysInterval, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start = start;
            DaysInterval = daysInterval;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        public DateTime Start { get; set; }
        public short DaysInterval { get; set; } = 1;

        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;
    }
}
