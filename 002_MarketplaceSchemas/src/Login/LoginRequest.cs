/*
 * Login credentials, an email and a password, with no validation attributes.
 */
namespace MarketplaceSchemas.Login
{
    public class LoginRequest
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
