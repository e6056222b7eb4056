using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Veldabex.BizObjects.User
{
    [ComVisible(true)]
    public class PasswordSettings
    {
        public PasswordSettings(int passwordMinLength, int passwordHistoryLength, string passwordRequiredChars)
        {
            PasswordHistoryLength = Math.Min(passwordHistoryLength, 100);
            PasswordMinLength = passwordMinLength;
            ParseCharSettings(passwordRequiredChars);
        }

        public int PasswordMinLength { get; private set; }
        public bool MustContainLowercaseChar { get; private set; }
        public bool MustContainUppercaseChars { get; private set; }
        public bool MustContainDigits { get; private set; }
        public bool MustContainSpecialCharacters { get; private set; }
        public int PasswordHistoryLength { get; private set; }

        public static readonly Regex OneOrMoreLowercase = new Regex("[a-z]+", RegexOptions.Compiled);
        public static readonly Regex OneOrMoreUppercase = new Regex("[A-Z]+", RegexOptions.Compiled);
        public static readonly Regex OneOrMoreDigits = new Regex("[0-9]+", RegexOptions.Compiled);

        internal void ParseCharSettings(string RequiredChars)
        {
            if (String.IsNullOrEmpty(RequiredChars))
            {
                return;
            }

            if (OneOrMoreUppercase.IsMatch(RequiredChars))
            {
                MustContainUppercaseChars = true;
            }

            if (OneOrMoreLowercase.IsMatch(RequiredChars))
            {
                MustContainLowercaseChar = true;
            }

            if (OneOrMoreDigits.IsMatch(RequiredChars))
            {
                MustContainDigits = true;
            }

            MustContainSpecialCharacters = ContainsSpecialCharacter(RequiredChars);
        }

        public static bool ContainsSpecialCharacter(string stringToCheck)
        {
            for (int i = 0; i < stringToCheck.Length; i++)
            {
                int ascii = Convert.ToInt32(stringToCheck[i]);
                if ((ascii <= 47) ||
                    ((ascii >= 58) && (ascii <= 64)) ||
                    ((ascii >= 91) && (ascii <= 96)) ||
                    (ascii >= 123))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
