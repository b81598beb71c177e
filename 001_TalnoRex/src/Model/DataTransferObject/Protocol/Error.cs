/*
 * Protocol entry for a failed or refused operation, printed as "Error: type - action".
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{
    public class Error : IProtocol
    {
        public ErrorType Type { get; set; }
        public Action Action { get; set; }

        public override string ToString()
        {
            return "Error: " + Type + " - " + Action;
        }
    }
}
