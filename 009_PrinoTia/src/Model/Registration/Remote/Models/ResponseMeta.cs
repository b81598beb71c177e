namespace PrinoTia.Model.Registration.Remote.Models
{
    /// <summary>
    /// Contains the states of the server's response.
    /// </summary>
    public class ResponseMeta
    {
        /// <summary>
        /// The status of the server's response.
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// Error information if the server's response contained an error.
        /// </summary>
        public ResponseError Error { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ResponseMeta()
        {
            // Created up front, so a meta with no error field still has a non-null Error. An
            // explicit JSON null overwrites it with null, which ParseBaseMeta reports as an error.
            Error = new ResponseError();
        }
    }
}
