/*
 * Plain data holder naming a product and its numeric identifier.
 */
namespace EltaNo.Model.Models
{
    public class Product
    {
        public string Name { get; set; }
        public double ProductId { get; set; }
    }
}
