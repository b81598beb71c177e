/*
 * One log line of a sync job: the path, the outcome entry and the SimpleOperation method that
 * produced it, joined by tabs in ToString.
 */
using TalnoRex.Model.DataTransferObject.Protocol;

namespace TalnoRex.Model.DataTransferObject
{
    public class ProtocolItem
    {
        public IProtocol Item { get; set; }
        public string Path { get; set; }
        public string Method { get; set; }

        public override string ToString()
        {
            return Path + '\t' + Item + "\t in: " + Method;
        }
    }
}
