/*
 * Shared by the Success, Information and Error protocol entries; exposes the action recorded.
 */
namespace TalnoRex.Model.DataTransferObject.Protocol
{
    public interface IProtocol
    {
        Action Action { get; set; }
    }
}
