/*
 * Outcome of opening a store: a success flag and a message.
 */
namespace MarketplaceSchemas.Account
{
    public class AccountStoreOpenResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
