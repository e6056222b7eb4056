/*
 * Mutable COM-visible record of a virtual classroom user. It holds identity and login fields, a
 * role, contact and address data, locale, time zone and customer ids, and every field is a string
 * except the role.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    [ComVisible(true)]
    public interface IVirtualClassRoomUser
    {
        string UserID { get; set; }
        string Title { get; set; }
        string UserName { get; set; }
        string FirstName { get; set; }
        string Surname { get; set; }
        string Password { get; set; }
        string Email { get; set; }
        VirtualClassRoomUserRoleType UserRoleType { get; set; }
        string Company { get; set; }

        string Locale { get; set; }

        string TimeZone { get; set; }

        string Phone { get; set; }

        string Fax { get; set; }

        string Mobile { get; set; }

        string Country { get; set; }

        string Zip { get; set; }

        string City { get; set; }

        string Street { get; set; }

        /// <summary>
        /// CustomerIdList is a single string rather than a collection, so implementers decide the
        /// list format.
        /// </summary>
        string CustomerIdList { get; set; }
    }
}
