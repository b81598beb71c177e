/*
 * Holds one start time for a scheduled autostart task and whether to run as soon as possible when
 * that time was missed.
 */
using WelraLor.Interface;
using System;

namespace WelraLor.Model.TimeTriggers
{
    /// <summary>
    /// Runs once, at start.
    /// </summary>
    public class UniqueTimeTrigger : ITimeTrigger
    {
        /// <summary>
        /// Leaves Start at DateTime's default value and IfMissedRunAsSoonAsPossible at true.
        /// </summary>
        public UniqueTimeTrigger() { }

        public UniqueTimeTrigger(DateTime start, bool ifMissedRunAsSoonAsPossible = true)
        {
            Start = start;
            IfMissedRunAsSoonAsPossible = ifMissedRunAsSoonAsPossible;
        }

        public DateTime Start { get; set; }

        public bool IfMissedRunAsSoonAsPossible { get; set; } = true;
    }
}
