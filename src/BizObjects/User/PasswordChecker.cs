/*
 * Validates a desired password against the configured PasswordSettings and returns the first rule
 * it breaks, or PASSWORD_ACCEPTED. The user overload first verifies the current password and then
 * hands off to the userId overload. The overload without a user passes 0, which skips the history
 * rule.
 */
using System;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.User
{
	public class PasswordChecker
	{
		private readonly PasswordSettings _passwordSettings;

		public PasswordChecker(PasswordSettings passwordSettings)
		{
			_passwordSettings = passwordSettings;
		}

		/// <summary>
		/// A null currentPassword skips the old-password check entirely, and a null confirmation
		/// skips the match check.
		/// </summary>
		public PasswordCheck CheckPassword(IAppUser user, string currentPassword, string desiredPassword, string desiredPasswordConfirmation = null)
		{
			if (user == null)
				throw new ArgumentNullException("user");

			if (desiredPassword == null)
				throw new ArgumentNullException("desiredPassword");

			if (currentPassword != null && !BOUser.DoesUserPasswordMatch(user.MandantId, user.UserName, currentPassword))
				return PasswordCheck.PASSWORD_OLD_PASSWORD_INCORRECT;

			return CheckPassword(user.UserId, desiredPassword, desiredPasswordConfirmation);
		}

		public PasswordCheck CheckPassword(string password, string passwordConfirmation = null)
		{
			return CheckPassword(0, password, passwordConfirmation);
		}

		public PasswordCheck CheckPassword(int userId, string password, string passwordConfirmation = null)
		{
			// Rules run in a fixed order and the first failure wins. For example, with a minimum
			// length of 8, "ab" confirmed as "ab" returns PASSWORD_NOT_LONG_ENOUGH before any
			// character rule is tried. The confirmation is compared with the invariant culture.
			if (passwordConfirmation != null && !password.Equals(passwordConfirmation, StringComparison.InvariantCulture))
				return PasswordCheck.PASSWORD_CONFIRMATION_DOES_NOT_MATCH;

			// A minimum length of 0 or less turns the length rule off.
			if (_passwordSettings.PasswordMinLength > 0 && password.Length < _passwordSettings.PasswordMinLength)
				return PasswordCheck.PASSWORD_NOT_LONG_ENOUGH;

			if (_passwordSettings.MustContainDigits && !PasswordSettings.OneOrMoreDigits.IsMatch(password))
				return PasswordCheck.PASSWORD_NO_DIGITS;

			if (_passwordSettings.MustContainLowercaseChar && !PasswordSettings.OneOrMoreLowercase.IsMatch(password))
				return PasswordCheck.PASSWORD_NO_LOWERCASE_CHARACTER;

			if (_passwordSettings.MustContainUppercaseChars && !PasswordSettings.OneOrMoreUppercase.IsMatch(password))
				return PasswordCheck.PASSWORD_NO_UPPERCASE_CHARACTER;

			if (_passwordSettings.MustContainSpecialCharacters && !PasswordSettings.ContainsSpecialCharacter(password))
				return PasswordCheck.PASSWORD_NO_SPECIAL_CHARACTERS;

			// The history lookup runs last and only when a history length is configured and userId
			// is positive.
			if (_passwordSettings.PasswordHistoryLength > 0 && userId > 0 && BOUser.IsPasswordAlreadyUsed(userId, password))
				return PasswordCheck.PASSWORD_ALREADY_USED;

			return PasswordCheck.PASSWORD_ACCEPTED;
		}
	}
}
