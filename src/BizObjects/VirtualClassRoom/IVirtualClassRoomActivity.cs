/*
 * Mutable COM-visible record of one virtual classroom activity: ids, type, title, optional start
 * and end times, buffers, session code, room size and an optional int group id.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    [ComVisible(true)]
    public interface IVirtualClassRoomActivity
    {
        string ActivityID { get; set; }
        VirtualClassRoomActivityType ActivityType { get; set; }
        string Description { get; set; }
        string LeaderID { get; set; }
        string OwnerID { get; set; }
        string Title { get; set; }
        /// <summary>
        /// Start and End are nullable, so an activity can exist without set times.
        /// </summary>
        System.DateTime? Start { get; set; }
        System.DateTime? End { get; set; }
        int StartBuffer { get; set; }
        int EndBuffer { get; set; }
        string SessionCode { get; set; }
        int RoomSize { get; set; }
        string VirtualSessionBookindId { get; set; }
        int? GroupID { get; set; }

        /// <summary>
        /// Redeclaring ToString puts it on the interface itself, so callers that hold only the
        /// interface see it as a member.
        /// </summary>
        string ToString();
    }
}
