using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    /// <summary>
    /// A user of the vitero virtual class room.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class ViteroUser : VirtualClassRoomUserBase
    {
        public ViteroUser(string userID, string userName, string firstName, string surname, string email)
            : base(userID, userName, firstName, surname, email, VirtualClassRoomUserRoleType.user)
        {
        }
    }
}
