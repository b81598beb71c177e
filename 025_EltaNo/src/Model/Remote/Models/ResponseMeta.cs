/*
 * Status, optional paging counts and error details of a response's meta section.
 */
namespace EltaNo.Model.Remote.Models
{
    public class ResponseMeta
    {
        public bool Status { get; set; }
        public int? Count { get; set; }
        public int? Page { get; set; }
        public int? PerPage { get; set; }
        public ResponseError Error { get; set; }

        public ResponseMeta()
        {
            // Error starts non-null, so reading Error.Code needs no null check on a fresh
            // instance.
            Error = new ResponseError();
        }
    }
}
