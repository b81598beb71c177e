/*
 * Wraps a Task Scheduler daily trigger, starting as every day, and exposes its day interval.
 */
using VelneRa.Enums;
using VelneRa.Models.TaskTriggerHelper.Interfaces;
using Microsoft.Win32.TaskScheduler;
using System;

namespace VelneRa.Models.TaskTriggerHelper
{
    public class DailyTaskTrigger : ITaskTrigger
    {
        private DailyTrigger _trigger = new DailyTrigger(1);

        public void SetTrigger(Trigger trigger)
        {
            // Only a DailyTrigger is accepted, and it is stored as given, so later changes through
            // either reference show in both.
            if (!(trigger is DailyTrigger))
                throw new NotSupportedException(trigger.TriggerType + " is not Supported for: DailyTrigger");
            _trigger = (DailyTrigger) trigger;
        }

        public Trigger GetTrigger()
        {
            // Returns the held instance itself, so edits to the result change this wrapper.
            return _trigger;
        }

        public ITaskTrigger Clone()
        {
            return new DailyTaskTrigger
            {
                _trigger = _trigger.Clone() as DailyTrigger
            };
        }

        /// <summary>
        /// An interval of 2 runs the task every other day.
        /// </summary>
        public void SetDaysInterval(short daysInterval)
        {
            _trigger.DaysInterval = daysInterval;
        }

        public short GetDaysInterval()
        {
            return _trigger.DaysInterval;
        }
    }
}
