/*
 * Holds a success flag plus an accompanying message, a plain settable result object.
 */
namespace MarketplaceSchemas.Account
{
    public class LiberateLicenseCodeAndEmailResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
