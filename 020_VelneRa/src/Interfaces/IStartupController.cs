using VelneRa.Models;

namespace VelneRa.Interfaces
{
    /// <summary>
    /// Lists the autostart entries of one source.
    /// </summary>
    public interface IStartupController
    {
        Result<IAutostartEntry> GetAutostartEntries(bool includeDeactivated = false);
    }
}
