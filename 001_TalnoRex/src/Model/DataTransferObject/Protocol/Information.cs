/*
 * Protocol entry for an operation skipped on purpose, such as an up-to-date file, printed as
 * "Information: type - action".
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{
    public class Information : IProtocol
    {
        public InformationType Type { get; set; }
        public Action Action { get; set; }

        public override string ToString()
        {
            return "Information: " + Type + " - " + Action;
        }
    }
}
