/*
 * Carries a host name to check; unlike StoreInfo.Host, it has no validation rules.
 */
namespace MarketplaceSchemas.Account
{
    public class AccountHostVerifyResquest
    {
        public string HostName { get; set; }
    }
}
