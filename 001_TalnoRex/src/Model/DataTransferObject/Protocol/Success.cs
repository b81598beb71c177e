/*
 * Protocol entry for a completed operation, printed as "Success: type - action".
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{
    public class Success : IProtocol
    {
        public SuccessType Type { get; set; }
        public Action Action { get; set; }

        public override string ToString()
        {
            return "Success: " + Type + " - " + Action;
        }
    }
}
