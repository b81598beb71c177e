/*
 * Wraps a Task Scheduler logon trigger and gives access to its delay after logon.
 */
using VelneRa.Enums;
using VelneRa.Models.TaskTriggerHelper.Interfaces;
using Microsoft.Win32.TaskScheduler;
using System;

namespace VelneRa.Models.TaskTriggerHelper
{
    public class LogonTaskTrigger : ITaskTrigger
    {
        private LogonTrigger _trigger = new LogonTrigger();

        public void SetTrigger(Trigger trigger)
        {
            // Any other trigger class is refused; the given instance is stored rather than copied.
            if (!(trigger is LogonTrigger))
                throw new NotSupportedException(trigger.TriggerType + " is not Supported for: LogonTrigger");

            _trigger = (LogonTrigger) trigger;
        }

        public Trigger GetTrigger()
        {
            // Returns the live instance, unlike BootTaskTrigger, which hands out a copy.
            return _trigger;
        }

        public ITaskTrigger Clone()
        {
            // Copies through the trigger's own Clone, so the new wrapper does not share the
            // trigger.
            return new LogonTaskTrigger
            {
                _trigger = _trigger.Clone() as LogonTrigger
            };
        }

        public void SetDelay(TimeSpan span)
        {
            // When the delay already has the same tick count, the assignment is skipped.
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
