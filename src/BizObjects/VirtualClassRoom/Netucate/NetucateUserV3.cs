/*
 * Represents a netucate (API V3) user. It adds no members to VirtualClassRoomUserBase and only
 * passes its constructor arguments on.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VirtualClassRoom.Netucate
{
    /// <summary>
    /// A user of the netucate virtual class room (API version 3).
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class NetucateUserV3 : VirtualClassRoomUserBase
    {
        /// <summary>
        /// The short form for a user not yet added to the class room: empty id and email, and the
        /// role user.
        /// </summary>
        public NetucateUserV3(string userName, string firstName, string surname)
            : this(string.Empty, userName, firstName, surname, string.Empty, VirtualClassRoomUserRoleType.user)
        {
        }

        public NetucateUserV3(string userID, string userName, string firstName, string surname, string email, VirtualClassRoomUserRoleType userRoleType)
            : base(userID, userName, firstName, surname, email, userRoleType)
        {
        }
    }
}
