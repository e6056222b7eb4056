/*
 * Holds one schedule entry for an activity as a serializable object: the activity ID, schedule
 * type, optional start date, duration, join buffer and session code. StartDateToString gives a
 * display form of the start date that does not depend on the thread's current culture.
 */
using System;
using System.Globalization;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    [Serializable]
    public class VirtualClassRoomActivitySchedule
    {
        private string _sessionCode = string.Empty;
        private string _activityID;
        private NetucateActivtyScheduleType _scheduleType;
        private DateTime? _startDate;
        private int _duration;
        private int _joinBuffer;

        public string ActivityID { get => _activityID; set => _activityID = value; }
        public NetucateActivtyScheduleType ScheduleType { get => _scheduleType; set => _scheduleType = value; }
        public DateTime? StartDate { get => _startDate; set => _startDate = value; }
        public string StartDateToString
        {
            get
            {
                // Without a start date it returns an empty string instead of reading Value, which
                // would throw.
                if (!_startDate.HasValue)
                {
                    return string.Empty;
                }

                // hh with tt gives a 12-hour clock, so 14:05 is rendered as "02:05 PM" with the
                // month first in the date part.
                return _startDate.Value.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.CreateSpecificCulture("en-us"));
            }
        }
        public int Duration { get => _duration; set => _duration = value; }
        public int JoinBuffer { get => _joinBuffer; set => _joinBuffer = value; }
        public string SessionCode { get => _sessionCode; set => _sessionCode = value; }
    }
}
