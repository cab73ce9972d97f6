/*
 * Result of adding a category: its new id, a success flag and a message.
 */
namespace MarketplaceSchemas.Category
{
    public class CategoryAdded
    {
        public int CategoryId { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
