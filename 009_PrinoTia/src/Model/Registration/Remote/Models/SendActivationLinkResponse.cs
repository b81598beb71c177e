namespace PrinoTia.Model.Registration.Remote.Models
{
    using Enums;

    /// <summary>
    /// Wraps the response of <see cref="Remote.Interfaces.IRemoteRegistrationService.SendActivationLink(User, Models.AppInformation, System.Globalization.CultureInfo, System.Threading.CancellationToken)"/>.
    /// </summary>
    public class SendActivationLinkResponse
    {
        /// <summary>
        /// Contains the status of the response.
        /// </summary>
        public ActivationLinkStatus ActivationLinkStatus { get; private set; }

        /// <summary>
        /// Contains the error code of the response.
        /// </summary>
        public ActivationLinkErrorCode ActivationLinkErrorCode { get; private set; }

        /// <summary>
        /// Contains the customer message of the response.
        /// </summary>
        public string CustomerMessage { get; private set; }

        /// <summary>
        /// Contains the error message of the response.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// The email address the activation link was sent to
        /// </summary>
        public string UserEmail { get; }

        /// <summary>
        /// The language the response message is in
        /// </summary>
        public string Language { get; }

        /// <summary>
        /// Constructor (parameterized).
        /// </summary>
        /// <param name="activationLinkStatus">Contains the status of the response. for more information see <see cref="ActivationLinkStatus"/>.</param>
        /// <param name="activationLinkErrorCode">Contains the error code of the response. For more information see <see cref="ActivationLinkErrorCode"/>.</param>
        /// <param name="message">Contains the error message if available.</param>
        /// <param name="customerMessage">Contians the customer message if available.</param>
        /// <param name="userEmail">The email address the activation link was sent to</param>
        /// <param name="language">The language the response message is in</param>
        public SendActivationLinkResponse(ActivationLinkStatus activationLinkStatus, ActivationLinkErrorCode activationLinkErrorCode, string message, string customerMessage, string userEmail, string language)
        {
            // No argument is checked. The service passes string.Empty for absent texts, except
            // UserEmail and Language on a successful 201, which come straight from server data and
            // may be null. ActivationLinkErrorCode None accompanies every Created result and most
            // ServerError results.
            ActivationLinkStatus = activationLinkStatus;
            ActivationLinkErrorCode = activationLinkErrorCode;
            Message = message;
            CustomerMessage = customerMessage;
            UserEmail = userEmail;
            Language = language;
        }
    }
}
