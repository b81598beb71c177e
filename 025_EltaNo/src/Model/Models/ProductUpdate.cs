/*
 * One update entry for a product: its type, location and numeric version.
 */
namespace EltaNo.Model.Models
{
    public class ProductUpdate
    {
        public Product Product { get; set; }
        public UpdateType UpdateType { get; set; }
        public string Url { get; set; }
        public double Version { get; set; }
    }
}
