/*
 * COM-visible enums for the virtual classroom: provider, schedule type, licence mode, activity
 * type and user role.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    [ComVisible(true)]
    public enum Providers
    {
        none = 0,
        netucate = 1,
        vitero = 2
    }

    /// <summary>
    /// No explicit values are given, so open is 0 and single is 1, the same numbers as
    /// CorporateRoom and ConcurrentUser.
    /// </summary>
    [ComVisible(true)]
    public enum NetucateActivtyScheduleType
    {
        /// <summary>
        /// For CorporateRoom
        /// </summary>
        open,
        /// <summary>
        /// For ConcurrentUser
        /// </summary>
        single
    }

    [ComVisible(true)]
    public enum LicenceMode
    {
        CorporateRoom = 0,
        ConcurrentUser = 1
    }

    [ComVisible(true)]
    public enum VirtualClassRoomActivityType
    {
        /// <summary>
        /// The @ prefix lets the C# keyword class serve as a member name; the member's name still
        /// reads class.
        /// </summary>
        @class = 0,
        meeting = 1,
        conference = 2,
        support = 3,
        recording = 4
    }

    [ComVisible(true)]
    public enum VirtualClassRoomUserRoleType
    {
        user = 0,
        assistant = 1,
        instructor = 2
    }
}
