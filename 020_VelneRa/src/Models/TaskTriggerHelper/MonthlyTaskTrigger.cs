/*
 * Wraps a Task Scheduler monthly trigger on fixed days of the month, starting as the 1st of every
 * month. The months can be read and set through either the library's enum or the program's
 * TaskTriggerEnums.
 */
using VelneRa.Enums;
using VelneRa.Models.TaskTriggerHelper.Interfaces;
using Microsoft.Win32.TaskScheduler;
using System;

namespace VelneRa.Models.TaskTriggerHelper
{
    public class MonthlyTaskTrigger : ITaskTrigger
    {
        private MonthlyTrigger _trigger = new MonthlyTrigger(1, MonthsOfTheYear.AllMonths);

        public void SetTrigger(Trigger trigger)
        {
            if (!(trigger is MonthlyTrigger))
                throw new NotSupportedException(trigger.TriggerType + " is not Supported for: MonthlyTrigger");
            // Only a MonthlyTrigger is accepted, and it is stored as the instance passed in.
            _trigger = (MonthlyTrigger) trigger;
        }

        public Trigger GetTrigger()
        {
            // Returns the live instance, so edits made by callers change this wrapper.
            return _trigger;
        }

        public ITaskTrigger Clone()
        {
            return new MonthlyTaskTrigger
            {
                _trigger = _trigger.Clone() as MonthlyTrigger
            };
        }

        /// <summary>
        /// Takes day numbers; for example, {1, 15} with all months runs on the 1st and 15th of each
        /// month. The array goes straight to the library trigger.
        /// </summary>
        public void SetDaysOfMonth(int[] daysOfMonth)
        {
            _trigger.DaysOfMonth = daysOfMonth;
        }

        public int[] GetDaysOfMonth()
        {
            return _trigger.DaysOfMonth;
        }


        public void SetMonthsOfTheYear(MonthsOfTheYear monthsOfTheYear)
        {
            _trigger.MonthsOfYear = monthsOfTheYear;
        }

        /// <summary>
        /// The numeric cast needs TaskTriggerEnums.MonthsOfTheYear to keep the library's flag
        /// values, so a combination of months keeps the same bits.
        /// </summary>
        public void SetMonthsOfYear(TaskTriggerEnums.MonthsOfTheYear monthsOfTheYear)
        {
            _trigger.MonthsOfYear = (MonthsOfTheYear) monthsOfTheYear;
        }

        public TaskTriggerEnums.MonthsOfTheYear GetMonthsOfTheYear()
        {
            return (TaskTriggerEnums.MonthsOfTheYear) _trigger.MonthsOfYear;
        }
        public MonthsOfTheYear GetMicrosoftMonthsOfTheYear()
        {
            return _trigger.MonthsOfYear;
        }


        /// <summary>
        /// Flag for running on the month's last day, whichever number that is in a given month.
        /// </summary>
        public void SetRunOnLastDayOfMonth(bool runOnLastDayOfMonth)
        {
            _trigger.RunOnLastDayOfMonth = runOnLastDayOfMonth;
        }

        public bool GetRunOnLastDayOfMonth()
        {
            return _trigger.RunOnLastDayOfMonth;
        }
    }
}
