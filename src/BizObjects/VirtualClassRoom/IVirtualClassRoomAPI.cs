/*
 * COM-visible facade over a virtual classroom service. It manages users, activities and their
 * schedules, uploaded files, registrations, recordings and login or join links. Most calls return
 * a bool, an id or a URL string, and LastError and LastErrorCode hold error state that callers can
 * read after a call.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    [ComVisible(true)]
    public interface IVirtualClassRoomAPI
    {
        string AddUser(IVirtualClassRoomUser virtualClassRoomUser, string mandatorName);
        bool EditUser(IVirtualClassRoomUser virtualClassRoomUser, string mandatorName);
        /// <summary>
        /// The two overloads look up an id either by user name or by user object, each within a
        /// mandator name.
        /// </summary>
        string GetUserID(string userName, string mandatorName);
        string GetUserID(IVirtualClassRoomUser virtualClassRoomUser, string mandatorName);
        IVirtualClassRoomUser GetUser(string id);
        List<IVirtualClassRoomUser> GetUsersList();
        bool DeleteUser(string id);
        bool DeleteUser(IVirtualClassRoomUser virtualClassRoomUser);
        /// <summary>
        /// DeleteGroup takes an int group id, while GetGroupFolders takes the group id as a string.
        /// </summary>
        bool DeleteGroup(int groupID);
        string GetUploadUserPictureURL(string userID);
        string GetUploadUserPictureURL(IVirtualClassRoomUser virtualClassRoomUser);
        bool UploadUserPicture(string userID, string filename, string file, string type);

        /// <summary>
        /// The activity is passed by ref, so the implementation may replace the caller's reference
        /// with another instance.
        /// </summary>
        bool AddActivity(ref IVirtualClassRoomActivity virtualClassRoomActivity);
        bool EditActivity(IVirtualClassRoomActivity virtualClassRoomActivity);
        IVirtualClassRoomActivity GetActivity(string activityID);
        /// <summary>
        /// This method also takes the activity by ref, so the caller's reference can change even
        /// though the call returns room sizes.
        /// </summary>
        List<int> GetRoomSizes(ref IVirtualClassRoomActivity virtualClassRoomActivity);
        bool DeleteActivity(string activityID);
        bool DeleteActivity(IVirtualClassRoomActivity virtualClassRoomActivity);
        bool EditActivitySchedule(VirtualClassRoomActivitySchedule netucateActivitySchedule);
        VirtualClassRoomActivitySchedule GetActivitySchedule(string activityID);

        /// <summary>
        /// Returns an int, matching the int nodeID that DeleteFile takes.
        /// </summary>
        int UploadFile(string fileName, byte[] dataBytes, string folder, string type);
        bool DeleteFile(int nodeID);
        XDocument GetGroupFolders(string groupID);

        /// <summary>
        /// Activity, user and group ids are strings here; the two flags choose the trainer or
        /// assistant role, and the last one sets whether an invite email is sent.
        /// </summary>
        bool RegisterUser(string activityID, string userID, string groupID, bool isTrainer, bool isAssistant, bool sendIniviteEmail);
        bool UnregisterUser(string activityID, string userID);
        List<IVirtualClassRoomUser> GetRegisteredUsers(string activityID);

        List<IVirtualClassRoomActivity> GetUserRegistration(string userID, VirtualClassRoomUserRoleType userRoleType, bool includedExpired);

        /// <summary>
        /// Start and end are strings, not DateTime values, so callers must format them before the
        /// call.
        /// </summary>
        XDocument GetSessionsRecording(string start, string end, string groupID, string customerID);
        XDocument GetSessionUsersRecording(string start, string end, string groupID, string customerID);

        string GetLoginURL(string userID);
        string GetJoinURL(string activityID, string userID);
        string BuildJoinURL(string sessionCode);

        string LastError { get; }
        int LastErrorCode { get; }

        bool SetPassword(IVirtualClassRoomUser virtualClassRoomUser, string mandatorName);
        bool SetPassword(string loginName, string mandatorName);

        /// <summary>
        /// Three overloads; the longest adds forceWrite and a LongTermOperationFeedbackDelegate
        /// callback.
        /// </summary>
        void SyncUsers(bool forceWrite);
        void SyncUsers();
        void SyncUsers(bool forceWrite, WELRODOR.Utils.LongTermOperationFeedbackDelegate feedback);
    }
}
