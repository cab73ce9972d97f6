/*
 * Describes a store's license: subdomain, URL, service mode, expiry and owner email, plus a
 * success flag and a message.
 */
using System;

namespace MarketplaceSchemas.Account
{
    public class GetStoreLicenseResponse
    {
        public string Subdomain { get; set; }
        public string UrlStore { get; set; }
        public int ServiceModeId { get; set; }
        /// <summary>
        /// Nullable, so a license can be returned with no expiration date.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
        public string OwnerEmail { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
