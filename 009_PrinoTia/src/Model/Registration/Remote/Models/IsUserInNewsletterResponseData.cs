namespace PrinoTia.Model.Registration.Remote.Models
{
    /// <summary>
    /// Object model representation of DataDTO of response.
    /// </summary>
    public class IsUserInNewsletterResponseData
    {
        /// <summary>
        /// Is the given user already subscribed to the newsletter?
        /// </summary>
        public bool Enabled
        {
            // Filled by Newtonsoft.Json. If the field is absent it stays false, which is read as
            // not subscribed.
            get;
            set;
        }
    }
}
