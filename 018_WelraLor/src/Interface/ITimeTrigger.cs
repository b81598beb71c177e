using System;

namespace WelraLor.Interface
{
    /// <summary>
    /// A time-based start of a scheduled-task autostart entry.
    /// </summary>
    public interface ITimeTrigger
    {
        DateTime Start { get; set; }

        bool IfMissedRunAsSoonAsPossible { get; set; }
    }
}
