/*
 * Marks one I/O failure as its own catchable type, carrying only a message.
 */
namespace SyncManager.Core.Execution;

public sealed class SourceChangedException : IOException
{
    public SourceChangedException(string message) : base(message)
    {
    }
}
