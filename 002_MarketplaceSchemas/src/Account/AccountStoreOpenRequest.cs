/*
 * Asks to open the store tied to a license code, using the same eight-letter-or-digit rule.
 */
using System.ComponentModel.DataAnnotations;

namespace MarketplaceSchemas.Account
{
    public class AccountStoreOpenRequest
    {
        [Required]
        [RegularExpression("^[0-9a-zA-Z]{8}$", ErrorMessage = "Formato de código de licencia no valido.")]
        public string FenreToLicenseCode { get; set; }
    }
}
