/*
 * Carries the inputs of a password reset request: an email, a mandator name and a two-letter
 * language code.
 */
namespace Veldabex.Core.DTO
{
    public class PasswordResetRequest
    {
        public string Email { get; set; }

        public string MandatorName { get; set; }

        public string TwoLetterLanguageCode { get; set; }
    }
}
