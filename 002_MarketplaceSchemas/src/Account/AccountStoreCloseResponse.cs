/*
 * Outcome of closing a store: a success flag and a message.
 */
namespace MarketplaceSchemas.Account
{
    public class AccountStoreCloseResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
