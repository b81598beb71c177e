/*
 * Progress of one sync job: phase, message, last file handled and a processed-operation count that
 * SimpleOperation raises with Interlocked; the count is a plain field rather than a property so
 * Interlocked.Increment can take it by ref.
 */
namespace TalnoRex.Model.DataTransferObject
{
    public class Status
    {
        public Status()
        {
            State = State.Setup;
        }

        public int TotalOperations { get; set; }
        public int ProcessedOperationCounter;

        public string StatusMessage
        {
            get;
            set;
        }

        public State State { get; set; }

        public string LastTouchedFile { get; set; }
    }
}
