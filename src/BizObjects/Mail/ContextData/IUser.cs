/*
 * Describes a user for mails: id, username, first and last name, email, language, gender and
 * password.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IUser
    {
        int UserId { get; }

        string Username { get; }

        string Firstname { get; }

        string Lastname { get; }

        string Email { get; }

        int LanguageId { get; }

        /// <summary>
        /// The mandator id is nullable.
        /// </summary>
        Guid? MandatorId { get; }

        Gender Gender { get; }

        string Password { get; }
    }
}
