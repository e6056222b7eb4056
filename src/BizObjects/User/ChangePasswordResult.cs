/*
 * Bundles a password check outcome with its error resource key and the user-facing error text,
 * both taken from that outcome through PasswordManager.
 */
using Veldabex.Core.Enums;
using System;

namespace Veldabex.BizObjects.User
{
	public class ChangePasswordResult
	{
		public PasswordCheck CheckResult { get; set; }
		public string ErrorResourceKey { get; set; }
		public string UserError { get; set; }

		/// <summary>
		/// The key and the text come from separate PasswordManager calls, and only the text uses
		/// the settings and resourceProvider.
		/// </summary>
		public static ChangePasswordResult GetResult(PasswordSettings passwordSettings, PasswordCheck checkResult, Func<string, string> resourceProvider)
		{
			return new ChangePasswordResult()
			{
				CheckResult = checkResult,
				ErrorResourceKey = PasswordManager.GetPasswordErrorResourceKey(checkResult),
				UserError = PasswordManager.GetPasswordErrorString(passwordSettings, checkResult, resourceProvider),
			};
		}
	}
}
