/*
 * Checks PasswordChecker against PasswordSettings: a strict checker for the accepted and refused
 * cases, and a lenient one showing that only the configured rules apply.
 */
using Veldabex.BizObjects.User;
using Veldabex.Core.Enums;
using Xunit;

namespace Veldabex.Tests
{
    public class PasswordCheckerTests
    {
        // at least 8 characters with a lowercase, an uppercase, a digit and a special character, as "aA1!" asks
        private static readonly PasswordChecker Checker = new PasswordChecker(new PasswordSettings(8, 0, "aA1!"));

        [Fact]
        public void AcceptsAGoodPassword()
        {
            Assert.Equal(PasswordCheck.PASSWORD_ACCEPTED, Checker.CheckPassword("Sommer#2026", "Sommer#2026"));
        }

        /// <summary>
        /// Each row breaks exactly one rule and gets its own answer; for example, the second
        /// password has seven characters, one short of eight. A null confirmation is not reported
        /// as a mismatch.
        /// </summary>
        [Theory]
        [InlineData("Sommer#2026", "Sommer#2027", PasswordCheck.PASSWORD_CONFIRMATION_DOES_NOT_MATCH)]
        [InlineData("So#2026", null, PasswordCheck.PASSWORD_NOT_LONG_ENOUGH)]
        [InlineData("Sommer#Herbst", null, PasswordCheck.PASSWORD_NO_DIGITS)]
        [InlineData("SOMMER#2026", null, PasswordCheck.PASSWORD_NO_LOWERCASE_CHARACTER)]
        [InlineData("sommer#2026", null, PasswordCheck.PASSWORD_NO_UPPERCASE_CHARACTER)]
        [InlineData("Sommer2026", null, PasswordCheck.PASSWORD_NO_SPECIAL_CHARACTERS)]
        public void RefusesEachMissingRuleWithItsOwnAnswer(string password, string confirmation, PasswordCheck expected)
        {
            Assert.Equal(expected, Checker.CheckPassword(password, confirmation));
        }

        [Fact]
        public void AsksOnlyForWhatTheSettingsAskFor()
        {
            var lenient = new PasswordChecker(new PasswordSettings(4, 0, "a"));

            // Six lowercase letters pass when the settings ask for four characters and only a
            // lowercase letter.
            Assert.Equal(PasswordCheck.PASSWORD_ACCEPTED, lenient.CheckPassword("sommer"));
        }
    }
}
