/*
 * Container for the list of product updates held in remote data.
 */
namespace EltaNo.Model.Models
{
    public class RemoteDataObject
    {
        public System.Collections.Generic.List<ProductUpdate> Updates { get; set; }
    }
}
