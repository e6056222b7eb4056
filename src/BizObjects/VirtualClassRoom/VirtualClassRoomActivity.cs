/*
 * Holds the data for one virtual classroom activity as a serializable object that implements
 * IVirtualClassRoomActivity. Each property is a plain get/set over its own backing field with no
 * validation. The only exception is VirtualSessionBookindId, which is an auto-property. ToString
 * returns the title.
 */
using System;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    [Serializable]
    public class VirtualClassRoomActivity : IVirtualClassRoomActivity
    {
        /// <summary>
        /// Starts as null because it has no initializer, while the other string fields start as
        /// empty strings.
        /// </summary>
        private string _activityID;
        private string _title = string.Empty;
        private string _leaderID = string.Empty;
        private string _ownerID = string.Empty;
        private string _description = string.Empty;
        private VirtualClassRoomActivityType _activityType;
        /// <summary>
        /// Nullable, so an activity can exist without start or end times; callers must check
        /// HasValue before reading Value.
        /// </summary>
        private DateTime? _start;
        private DateTime? _end;
        private int _startBuffer;
        private int _endBuffer;
        private string _sessionCode = string.Empty;
        private int _roomSize;
        /// <summary>
        /// Null means no group has been assigned.
        /// </summary>
        private int? _groupID;

        public string ActivityID { get => _activityID; set => _activityID = value; }
        public int? GroupID { get => _groupID; set => _groupID = value; }
        public string Title { get => _title; set => _title = value; }
        public string LeaderID { get => _leaderID; set => _leaderID = value; }
        public string OwnerID { get => _ownerID; set => _ownerID = value; }
        public string Description { get => _description; set => _description = value; }
        public VirtualClassRoomActivityType ActivityType { get => _activityType; set => _activityType = value; }
        public DateTime? Start { get => _start; set => _start = value; }
        public DateTime? End { get => _end; set => _end = value; }
        public int StartBuffer { get => _startBuffer; set => _startBuffer = value; }
        public int EndBuffer { get => _endBuffer; set => _endBuffer = value; }
        public string SessionCode { get => _sessionCode; set => _sessionCode = value; }
        public int RoomSize { get => _roomSize; set => _roomSize = value; }
        public override string ToString()
        {
            // Returns an empty string by default, or null if Title was explicitly set to null.
            return _title;
        }

        /// <summary>
        /// Has no backing field and no initializer, so it stays null until set.
        /// </summary>
        public string VirtualSessionBookindId { get; set; }
    }
}
