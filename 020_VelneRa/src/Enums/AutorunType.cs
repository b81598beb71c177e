namespace VelneRa.Enums
{
    /// <summary>
    /// Where an autostart entry is kept: a registry run key or value (User = HKCU, Local = HKLM),
    /// a startup folder or the Task Scheduler.
    /// </summary>
    public enum AutorunType
    {
        UserRun,
        UserRunOnce,
        LocalRun,
        LocalRunOnce,
        LocalRunOnceEx,
        LocalServices,
        LocalServicesOnce,
        LocalRunWow6432,
        LocalRunOnceWow6432,
        UserSpecialRun,
        UserSpecialLoad,
        LocalSpecialRun,
        LocalSpecialLoad,
        UserPolicies,
        LocalPolicies,
        UserAutorun,
        AllUsersAutorun,
        TaskScheduler
    }
}
