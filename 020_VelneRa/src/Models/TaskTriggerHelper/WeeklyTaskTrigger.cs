/*
 * Wraps a Task Scheduler weekly trigger, starting as every Sunday, with accessors for its days in
 * both the library's and the program's enums and for its week interval.
 */
using VelneRa.Enums;
using VelneRa.Models.TaskTriggerHelper.Interfaces;
using Microsoft.Win32.TaskScheduler;
using System;

namespace VelneRa.Models.TaskTriggerHelper
{
    public class WeeklyTaskTrigger : ITaskTrigger
    {
        private WeeklyTrigger _trigger = new WeeklyTrigger(DaysOfTheWeek.Sunday, 1);

        public void SetTrigger(Trigger trigger)
        {
            if (!(trigger is WeeklyTrigger))
                throw new NotSupportedException(trigger.TriggerType + " is not Supported for: WeeklyTrigger");
            // Only a WeeklyTrigger is accepted, and it is stored as given, not copied.
            _trigger = (WeeklyTrigger) trigger;
        }

        public Trigger GetTrigger()
        {
            // Returns the live instance, not a copy.
            return _trigger;
        }

        public ITaskTrigger Clone()
        {
            return new WeeklyTaskTrigger
            {
                _trigger = _trigger.Clone() as WeeklyTrigger
            };
        }


        /// <summary>
        /// DaysOfWeek is a flag set, so Monday combined with Friday runs on both days.
        /// </summary>
        public void SetDaysOfTheWeek(DaysOfTheWeek daysOfTheWeek)
        {
            _trigger.DaysOfWeek = daysOfTheWeek;
        }

        /// <summary>
        /// A numeric cast from the program's enum, so both enums must keep matching values.
        /// </summary>
        public void SetDaysOfTheWeeks(TaskTriggerEnums.DaysOfTheWeek daysOfTheWeek)
        {
            _trigger.DaysOfWeek = (DaysOfTheWeek) daysOfTheWeek;
        }

        public DaysOfTheWeek GetMaicrosoftDaysOfTheWeek()
        {
            return _trigger.DaysOfWeek;
        }

        public TaskTriggerEnums.DaysOfTheWeek GetDaysOfTheWeek()
        {
            return (TaskTriggerEnums.DaysOfTheWeek) _trigger.DaysOfWeek;
        }

        /// <summary>
        /// An interval of 2 runs on the chosen days every other week.
        /// </summary>
        public void SetWeeksInterval(short weeksInterval)
        {
            _trigger.WeeksInterval = weeksInterval;
        }

        public short GetWeeksInterval()
        {
            return _trigger.WeeksInterval;
        }
    }
}
