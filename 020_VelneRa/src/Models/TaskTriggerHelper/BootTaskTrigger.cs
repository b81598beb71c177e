/*
 * Wraps a Task Scheduler boot trigger behind ITaskTrigger and gives access to its start delay
 * after boot.
 */
using VelneRa.Enums;
using VelneRa.Models.TaskTriggerHelper.Interfaces;
using Microsoft.Win32.TaskScheduler;
using System;

namespace VelneRa.Models.TaskTriggerHelper
{
    public class BootTaskTrigger : ITaskTrigger
    {
        private BootTrigger _trigger = new BootTrigger();

        public void SetTrigger(Trigger trigger)
        {
            // Any other trigger class is refused; an accepted trigger is stored as the instance
            // passed in.
            if (!(trigger is BootTrigger))
                throw new NotSupportedException(trigger.TriggerType + " is not Supported for: BootTrigger");
            _trigger = trigger as BootTrigger;
        }

        public Trigger GetTrigger()
        {
            // Hands out a copy, so changes made through the result never reach the held trigger.
            return _trigger.Clone() as Trigger;
        }

        public ITaskTrigger Clone()
        {
            // Built from GetTrigger, which already copies, so the new wrapper is independent of
            // this one.
            return new BootTaskTrigger
            {
                _trigger = GetTrigger() as BootTrigger
            };
        }

        public void SetDelay(TimeSpan span)
        {
            // When the tick counts already match, the assignment is skipped.
            if (_trigger.Delay.Ticks == span.Ticks)
                return;
            _trigger.Delay = span;
        }

        public TimeSpan GetDelay()
        {
            return _trigger.Delay;
        }
    }
}
