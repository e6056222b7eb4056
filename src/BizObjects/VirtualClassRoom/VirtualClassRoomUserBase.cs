/*
 * Holds the data every virtual class room user has, whatever the provider. The protected
 * constructor fills identity, names, email and role, so a subclass decides the role (ViteroUser
 * passes user). Title, Password and the contact and address fields stay null until set, and every
 * property stays writable after construction.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    /// <summary>
    /// A user of a virtual class room: the data all providers' users share.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public abstract class VirtualClassRoomUserBase : IVirtualClassRoomUser
    {
        protected VirtualClassRoomUserBase(string userID, string userName, string firstName, string surname, string email, VirtualClassRoomUserRoleType userRoleType)
        {
            UserID = userID;
            UserName = userName;
            FirstName = firstName;
            Surname = surname;
            Email = email;
            UserRoleType = userRoleType;
        }

        public string UserID { get; set; }
        public string Title { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public VirtualClassRoomUserRoleType UserRoleType { get; set; }
        public string Company { get; set; }
        public string Locale { get; set; }
        public string TimeZone { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Mobile { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string CustomerIdList { get; set; }

        public override string ToString()
        {
            // For UserName "jdoe", FirstName "Jane", Surname "Doe" and UserID "42" this gives
            // "jdoe (Jane Doe, 42)"; a null field prints as empty text.
            return string.Format("{0} ({1} {2}, {3})", UserName, FirstName, Surname, UserID);
        }
    }
}
