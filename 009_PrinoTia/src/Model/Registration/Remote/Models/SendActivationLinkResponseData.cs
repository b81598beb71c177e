namespace PrinoTia.Model.Registration.Remote.Models
{
    /// <summary>
    /// Defines the properties of the data as returned by the server.
    /// </summary>
    public class SendActivationLinkResponseData
    {
        /// <summary>
        /// The email the activation link was sent to.
        /// </summary>
        public string UserEmail
        {
            // Set by Newtonsoft.Json from the 201 data. It stays null when the field is absent and
            // is passed to the response unchanged.
            get;
            set;
        }
        /// <summary>
        /// The language the email (<see cref="UserEmail"/>) is in.
        /// </summary>
        public string Language
        {
            get;
            set;
        }
    }
}
