/*
 * Answer to a host-name check: whether it is available, plus a message.
 */
namespace MarketplaceSchemas.Account
{
    public class AccountHostVerifyResponse
    {
        public bool IsAvailable { get; set; }
        public string Message { get; set; }
    }
}
