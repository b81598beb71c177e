/*
 * Error details from a response: numeric code, message and customer-facing message.
 */
namespace EltaNo.Model.Remote.Models
{
    public class ResponseError
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string CustomerMessage { get; set; }
    }
}
