/*
 * Outcome of a license update: a success flag and a message.
 */
namespace MarketplaceSchemas.Account
{
    public class AccountUpdateLicenseResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
