/*
 * Carries what is needed to create a store account: an eight-character license code, a password
 * and the store's subdomain, each checked by data-annotation rules before use.
 */
using System.ComponentModel.DataAnnotations;

namespace MarketplaceSchemas.Account
{
    public class AccountAdminRequest
    {
        /// <summary>
        /// Store starts as an empty StoreInfo, so [Required] on Store fails only if a caller or
        /// deserializer later sets it to null.
        /// </summary>
        public AccountAdminRequest()
        {
            Store = new StoreInfo();
        }

        /// <summary>
        /// The pattern allows exactly eight letters or digits, so "Ab12cd34" passes while
        /// "Ab12-d34" or a seven-character code fails.
        /// </summary>
        [Required]
        [RegularExpression("^[0-9a-zA-Z]{8}$", ErrorMessage = "Formato de código de licencia no valido.")]
        public string FenreToLicenseCode { get; set; }
        /// <summary>
        /// Any run of non-whitespace characters passes; [Required] is what rejects a null or empty
        /// value.
        /// </summary>
        [Required]
        [RegularExpression("^\\S*$", ErrorMessage = "Formato de contraseña no valido.")]
        public string Password { get; set; }

        [Required]
        public StoreInfo Store { get; set; }
    }
    public class StoreInfo
    {
        [Required]
        [RegularExpression("^[0-9a-zA-Z]{2,63}$",ErrorMessage ="Formato de subdominio no valido.")]
        public string Host { get; set; }
    }
}
