using VelneRa.Enums;

namespace VelneRa.Interfaces
{
    /// <summary>
    /// One program started automatically, from a startup folder, the registry or the Task
    /// Scheduler.
    /// </summary>
    public interface IAutostartEntry
    {
        string Name { get; set; }
        string Path { get; set; }
        string Arguments { get; set; }
        string PathWithParameter { get; }
        bool IsEnabled { get; }
        Location Location { get; set; }
        Status Status { get; set; }
        StartUser StartUser { get; set; }
        AutorunType AutorunType { get; set; }
        int UserRating { get; set; }
        bool Exists { get; }

        void Create();
        void Delete();
        void ChangeStatus(Status newStatus);
        void ChangeStartUser(StartUser newStartUser);
        IAutostartEntry Clone();
    }
}
