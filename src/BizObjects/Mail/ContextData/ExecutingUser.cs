/*
 * Read-only description of the user acting behind a mail, with four constructors for different
 * amounts of known data. Fields that a constructor skips keep their defaults: 0 for UserId and
 * LanguageId, and null for the strings and MandatorId.
 */
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class ExecutingUser : IExecutingUser
    {
        private readonly int _userId;
        private readonly string _username;
        private readonly string _lastname;
        private readonly string _firstname;
        private readonly string _email;
        private readonly int _languageId;
        private readonly System.Guid? _mandatorId;
        private readonly string _fullName;
        private readonly string _phone;
        private readonly Gender _gender;
        private readonly string _password;

        /// <summary>
        /// This is the only overload that sets languageId, which defaults to 1031 here. The other
        /// overloads leave it at 0.
        /// </summary>
        public ExecutingUser(int userId, string username, string lastname, string firstname, int languageId = 1031, string email = null, System.Guid? mandatorId = null, string fullName = null, string phone = null)
        {
            _userId = userId;
            _username = username;
            _lastname = lastname;
            _firstname = firstname;
            _languageId = languageId;
            _email = email;
            _mandatorId = mandatorId;
            _fullName = fullName;
            _phone = phone;
        }

        /// <summary>
        /// For a sender known only by full name, phone and email: UserId and LanguageId stay 0 and
        /// the name parts stay null.
        /// </summary>
        public ExecutingUser(string fullName, string phone, string email, System.Guid? mandatorId = null)
        {
            _email = email;
            _fullName = fullName;
            _phone = phone;
            _mandatorId = mandatorId;
        }

        /// <summary>
        /// Takes a non-nullable Guid, so MandatorId always has a value when the object is built
        /// this way.
        /// </summary>
        public ExecutingUser(System.Guid mandatorId)
        {
            _mandatorId = mandatorId;
        }

        /// <summary>
        /// Sets only the id, so every string getter returns null and MandatorId has no value.
        /// </summary>
        public ExecutingUser(int userId)
        {
            _userId = userId;
        }

        public int UserId => _userId;

        public string Username => _username;

        public string Lastname => _lastname;

        public string Firstname => _firstname;

        public string Email => _email;

        public int LanguageId => _languageId;

        public System.Guid? MandatorId => _mandatorId;

        public string FullName => _fullName;

        public string Phone => _phone;

        public Gender Gender => _gender;

        public string Password => _password;
    }

}
