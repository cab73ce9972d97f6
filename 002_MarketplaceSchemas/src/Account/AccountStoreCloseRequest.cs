/*
 * Asks to close the store tied to a license code, which must be exactly eight letters or digits.
 */
using System.ComponentModel.DataAnnotations;

namespace MarketplaceSchemas.Account
{
    public class AccountStoreCloseRequest
    {
        [Required]
        [RegularExpression("^[0-9a-zA-Z]{8}$", ErrorMessage = "Formato de código de licencia no valido.")]
        public string FenreToLicenseCode { get; set; }
    }
}
