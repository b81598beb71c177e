namespace PrinoTia.Model.Registration.Remote.Models
{
    /// <summary>
    /// Defines the properties of the error meta information
    /// </summary>
    public class ResponseError
    {
        /// <summary>
        /// The <see cref="Enums.ActivationLinkErrorCode"/> defined by the server.
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// Short description of the error.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Displayable message for the customer.
        /// </summary>
        public string CustomerMessage { get; set; }
    }
}
