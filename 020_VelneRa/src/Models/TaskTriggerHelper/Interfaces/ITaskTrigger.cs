using Microsoft.Win32.TaskScheduler;

namespace VelneRa.Models.TaskTriggerHelper.Interfaces
{
    /// <summary>
    /// Wraps one Task Scheduler trigger of a given kind.
    /// </summary>
    public interface ITaskTrigger
    {
        void SetTrigger(Trigger trigger);
        Trigger GetTrigger();
        ITaskTrigger Clone();
    }
}
