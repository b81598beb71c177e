/*
 * Wraps a Task Scheduler monthly day-of-week trigger that starts as the first Sunday of every
 * month. Each setting has one accessor pair for the library's enums and one for the program's
 * TaskTriggerEnums. The program's enums are converted by plain casts between underlying numbers,
 * so the results are right only while both enums keep the same numeric value for every member.
 */
using VelneRa.Enums;
using VelneRa.Models.TaskTriggerHelper.Interfaces;
using Microsoft.Win32.TaskScheduler;
using System;

namespace VelneRa.Models.TaskTriggerHelper
{
    public class MonthlyDowTaskTrigger : ITaskTrigger
    {
        private MonthlyDOWTrigger _trigger =
            new MonthlyDOWTrigger(DaysOfTheWeek.Sunday, MonthsOfTheYear.AllMonths, WhichWeek.FirstWeek);

        public void SetTrigger(Trigger trigger)
        {
            if (!(trigger is MonthlyDOWTrigger))
                throw new NotSupportedException(trigger.TriggerType + " is not Supported for: MonthlyDOWTrigger");
            // The given instance is stored, so the caller keeps a live reference to this wrapper's
            // trigger.
            _trigger = (MonthlyDOWTrigger) trigger;
        }

        public Trigger GetTrigger()
        {
            return _trigger;
        }

        public ITaskTrigger Clone()
        {
            return new MonthlyDowTaskTrigger
            {
                _trigger = _trigger.Clone() as MonthlyDOWTrigger
            };
        }

        /// <summary>
        /// WeeksOfMonth is a flag set: for example, FirstWeek combined with ThirdWeek, plus Sunday,
        /// runs on the first and third Sundays of the selected months.
        /// </summary>
        public void SetWhichWeek(WhichWeek whichWeek)
        {
            _trigger.WeeksOfMonth = whichWeek;
        }

        /// <summary>
        /// Same as SetWhichWeek, but converts the program's enum by a numeric cast.
        /// </summary>
        public void SetWhichWeeks(TaskTriggerEnums.WhichWeek whichWeek)
        {
            _trigger.WeeksOfMonth = (WhichWeek) whichWeek;
        }

        public WhichWeek GetMicrosoftWhichWeek()
        {
            return _trigger.WeeksOfMonth;
        }

        public TaskTriggerEnums.WhichWeek GetWhichWeek()
        {
            // Cast back to the program's enum; a value with no matching member still comes through
            // as its number.
            return (TaskTriggerEnums.WhichWeek) _trigger.WeeksOfMonth;
        }

        public void SetMonthsOfTheYear(MonthsOfTheYear monthsOfTheYear)
        {
            _trigger.MonthsOfYear = monthsOfTheYear;
        }

        public void SetMonthsOfTheYear(TaskTriggerEnums.MonthsOfTheYear monthsOfTheYear)
        {
            // The cast keeps the bits as they are, so a combination of months needs the same flag
            // values in both enums.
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

        public void SetDaysOfTheWeek(DaysOfTheWeek daysOfTheWeek)
        {
            _trigger.DaysOfWeek = daysOfTheWeek;
        }

        public void SetDaysOfWeek(TaskTriggerEnums.DaysOfTheWeek daysOfTheWeek)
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
        /// Stores the flag in RunOnLastWeekOfMonth, whatever the parameter is named.
        /// </summary>
        public void SetRunOnLastWeekOfMonth(bool runOnLastDayOfMonth)
        {
            _trigger.RunOnLastWeekOfMonth = runOnLastDayOfMonth;
        }

        /// <summary>
        /// Returns RunOnLastWeekOfMonth, the flag set by SetRunOnLastWeekOfMonth.
        /// </summary>
        public bool GetRunOnLastDayOfMonth()
        {
            return _trigger.RunOnLastWeekOfMonth;
        }
    }
}
