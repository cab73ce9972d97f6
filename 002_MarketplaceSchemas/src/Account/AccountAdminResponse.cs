/*
 * Result of store account creation: the customer's identifiers, the store URL, a success flag and
 * a message.
 */
using System;

namespace MarketplaceSchemas.Account
{
    public class AccountAdminResponse
    {
        public Guid CustomerGuid { get; set; }
        public int CustomerId { get; set; }
        public string UrlStore { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
