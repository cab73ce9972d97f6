/*
 * Outcome of deleting a store: a success flag and a message.
 */
namespace MarketplaceSchemas.Account
{
    public class DeleteStoreResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
