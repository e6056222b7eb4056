/*
 * Immutable snapshot of a user that a mail concerns, read through the getters that IAffectedUser
 * requires. The four constructors fill different subsets of the readonly fields. Anything a
 * constructor leaves out keeps its default: 0 for the ints, null for strings and MandatorId, and
 * the enum's zero value for Gender.
 */
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class AffectedUser : IAffectedUser
    {
        private readonly int _userId;
        private readonly string _username;
        private readonly string _lastname;
        private readonly string _firstname;
        private readonly string _email;
        private readonly int _languageId;
        private readonly System.Guid? _mandatorId;
        private readonly Gender _gender;
        private readonly string _password;

        /// <summary>
        /// Password stays null with this overload, and languageId defaults to 1031 and gender to
        /// Gender.none when they are not passed.
        /// </summary>
        public AffectedUser(int userId, string username, string lastname, string firstname, int languageId = 1031, string email = null, System.Guid? mandatorId = null, Gender gender = Gender.none)
        {
            _userId = userId;
            _username = username;
            _lastname = lastname;
            _firstname = firstname;
            _languageId = languageId;
            _email = email;
            _mandatorId = mandatorId;
            _gender = gender;
        }

        /// <summary>
        /// Same as the overload above plus a password. With four arguments only the first overload
        /// applies, because password has no default; a string fifth argument binds here and an int
        /// fifth argument binds to the first overload.
        /// </summary>
        public AffectedUser(int userId, string username, string lastname, string firstname, string password, int languageId = 1031, string email = null, System.Guid? mandatorId = null, Gender gender = Gender.none)
        {
            _userId = userId;
            _username = username;
            _lastname = lastname;
            _firstname = firstname;
            _password = password;
            _email = email;
            _languageId = languageId;
            _mandatorId = mandatorId;
            _gender = gender;
        }

        /// <summary>
        /// Only UserId is set, so LanguageId is 0 rather than 1031 and every string is null.
        /// </summary>
        public AffectedUser(int userId)
        {
            _userId = userId;
        }

        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        public AffectedUser()
        {
        }

        public int UserId => _userId;

        public string Username => _username;

        public string Lastname => _lastname;

        public string Firstname => _firstname;

        public string Email => _email;

        public int LanguageId => _languageId;

        public System.Guid? MandatorId => _mandatorId;

        public Gender Gender => _gender;

        public string Password => _password;

        public string FullName { get; }

        public string Phone { get; }
    }

}
