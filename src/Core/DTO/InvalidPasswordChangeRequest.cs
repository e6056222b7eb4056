namespace Veldabex.Core.DTO
{
    /// <summary>
    /// Specifies a password change attempt for an existing <see cref="VeldabexUser"/> for 
    /// <see cref="Mandator.PasswordChangeValidation"/> rule check. 
    /// </summary>
    public class InvalidPasswordChangeRequest
    {
        /// <summary>
        /// Mandator and user name identify the account whose password change is checked.
        /// </summary>
        public string MandatorName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Existing user password in an encrypted (hashed) string form
        /// </summary>
        public string ExistingPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
