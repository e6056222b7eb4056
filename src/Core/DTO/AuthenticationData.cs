/*
 * Carries login input: user name, password, mandator name and an optional language id.
 */
namespace Veldabex.Core.DTO
{
    public class AuthenticationData
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string MandatorName { get; set; }
        public int? LanguageId { get; set; }
    }
}
