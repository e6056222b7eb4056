using System;

namespace Veldabex.BizObjects
{
    public partial class BOUser
    {
        /// <summary>
        /// Sort orders of user lists (passed as @sortOrder to the stored procedures).
        /// Every ...Desc value is its ...Asc value + 1.
        /// </summary>
        [Serializable]
        public enum SortSpec
        {
            /// <summary>
            /// kein Wert angegeben
            /// </summary>
            Undef = -1,
            LastNameAsc = 0,
            LastNameDesc = 1,
            FirstNameAsc = 2,
            FirstNameDesc = 3,
            CodeNameAsc = 4,
            CodeNameDesc = 5,
            MandatorAsc = 6,
            MandatorDesc = 7,
            EmailAsc = 8,
            EmailDesc = 9,
            StatusCodeAsc = 10,
            StatusCodeDesc = 11,
            StatusDateAsc = 12,
            StatusDateDesc = 13,
            Data1Asc = 14,
            Data1Desc = 15,
            DivisionAsc = 16,
            DivisionDesc = 17,
            OfficeAsc = 18,
            OfficeDesc = 19
        }

        /// <summary>
        /// Result of <see cref="IsUserTrainer"/>.
        /// </summary>
        [Serializable]
        public enum UserTrainerStatus
        {
            Unknown = -1,
            User = 0,
            Trainer = 1,
            IsTrainer = Trainer
        }

        /// <summary>
        /// Result of <see cref="IsUserOnline"/>.
        /// </summary>
        [Serializable]
        public enum UserLoginStatus
        {
            Unknown = -1,
            LoggedOut = 0,
            LoggedIn = 1
        }

        /// <summary>
        /// Kind of the address data of a user (<see cref="ContactData"/>).
        /// </summary>
        [Serializable]
        public enum ContactType
        {
            business = 1,
            personal = 2
        }
    }
}
