namespace PrinoTia.Model.Registration.Remote.Models
{
    using Enums;

    /// <summary>
    /// Result of the newsletter check. The status is fixed at construction and is the only value
    /// the constructor sets.
    /// </summary>
    public class IsUserInNewsletterResponse
    {
        /// <summary>
        /// The status of the request <see cref="UserInNewsletterStatus"/>.
        /// </summary>
        public UserInNewsletterStatus UserInNewsletterStatus { get; }

        /// <summary>
        /// The customer message.
        /// </summary>
        public string CustomerMessage { get; private set; }

        /// <summary>
        /// The error message.
        /// </summary>
        public string Message { get; private set; }
        
        /// <summary>
        /// Constructor (parameterized).
        /// </summary>
        /// <param name="status">Response status code of newsletter request. For more information see <see cref="UserInNewsletterStatus"/>.</param>
        public IsUserInNewsletterResponse(UserInNewsletterStatus status)
        {
            UserInNewsletterStatus = status;
        }
    }
}
