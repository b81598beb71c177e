namespace WelraLor.Interface
{
    /// <summary>
    /// An autostart entry of the program: a Run key value, a Startup folder shortcut or a task.
    /// </summary>
    public interface IAutostartEntry
    {
        bool IsAutostartEnabled { get; }

        void CreateEntry();

        void DeleteEntry();
    }
}
