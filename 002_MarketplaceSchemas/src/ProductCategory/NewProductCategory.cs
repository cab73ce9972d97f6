/*
 * Links a product to a category by their two ids.
 */
namespace MarketplaceSchemas.ProductCategory
{
    public class NewProductCategory
    {
        public int ProductId { get; set; }
        public int CategoryId { get; set; }
    }
}
