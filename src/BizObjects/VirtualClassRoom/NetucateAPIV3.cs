/*
 * Wraps a remote virtual classroom service's XML-over-HTTP API behind IVirtualClassRoomAPI. Each
 * operation loads an embedded XML request template through LoadRequestXml, which also fills in the
 * registrar credentials and customer ID. It then swaps the template's $placeholder$ tokens for
 * escaped values, posts the result through DoRequest and checks the reply with CheckResponse
 * before reading attributes of the netucate.Return element. DoRequest and CheckResponse share
 * _lastError and _lastErrorCode; DoRequest clears both at the start of every call, so LastError
 * only ever describes the most recent request. Run, inherited from the long-term operation base,
 * synchronizes the mandator's local users with the remote service and reports progress through a
 * feedback delegate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Veldabex.BizObjects.VirtualClassRoom.Netucate;
using System.Net;
using System.Xml.Linq;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Security;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    /// <summary>
    /// The error of the latest request is kept in instance fields, so concurrent calls on one
    /// instance overwrite each other's LastError and LastErrorCode.
    /// </summary>
    [Serializable]
    internal class NetucateAPIV3 : VeldabexLongTermOperationBase, IVirtualClassRoomAPI
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(NetucateAPIV3));

        private const string ILINK10_NOEMAIL = "noone@nowhere.de";
        /// <summary>
        /// Exact template text that SetPassword removes so the edit request carries only login name
        /// and password; it must match the template character for character or Replace silently
        /// does nothing.
        /// </summary>
        private const string MOREATTRIBUTES = "moreAttributes=\"\"";

        private int _lastErrorCode = 0;
        /// <summary>
        /// WebRequest.Timeout is in milliseconds, so 300000 gives each call five minutes before
        /// DoRequest catches the timeout as an error.
        /// </summary>
        private int _requestTimeout = 300000;
        private string _lastError = string.Empty;

        /// <summary>
        /// The base stores the mandator, and this class later reads its service URL, registrar
        /// credentials and customer ID from it.
        /// </summary>
        internal NetucateAPIV3(Mandator mandator, AppUser appUser)
            : base(mandator, appUser)
        {
        }

        /// <summary>
        /// Returns the remote ID of the new user, or an empty string on failure; the ID comes from
        /// a second GetUserID request rather than from the add response, so a failed lookup after a
        /// successful add also yields an empty string.
        /// </summary>
        public string AddUser(IVirtualClassRoomUser netucateUser, string mandatorName)
        {
            StringBuilder request = LoadRequestXml("AddUserV3.xml");

            VirtualClassRoomHelper.AddUserAttributes(request, netucateUser, _mandator, mandatorName);

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
                return GetUserID(netucateUser, mandatorName);
            else
                return string.Empty;
        }

        /// <summary>
        /// The user's UserID must already hold the remote ID, since it is what selects the record
        /// to change; returns false on any transport or service error.
        /// </summary>
        public bool EditUser(IVirtualClassRoomUser netucateUser, string mandatorName)
        {
            StringBuilder request = LoadRequestXml("EditUserV3.xml");

            request.Replace("$userID$", EscapeXml(netucateUser.UserID));

            VirtualClassRoomHelper.AddUserAttributes(request, netucateUser, _mandator, mandatorName);

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        /// <summary>
        /// Builds a user from the attributes of netucate.Return, with any missing attribute turned
        /// into an empty string; the role is always user, and null is returned when the request or
        /// the check fails.
        /// </summary>
        public IVirtualClassRoomUser GetUser(string userID)
        {
            StringBuilder request = LoadRequestXml("GetUserV3.xml");

            request.Replace("$userID$", EscapeXml(userID));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
            {
                string userName = response.Root.Element("netucate.Return").Attribute("UserName") != null ? response.Root.Element("netucate.Return").Attribute("UserName").Value : string.Empty;
                string firstname = response.Root.Element("netucate.Return").Attribute("FirstName") != null ? response.Root.Element("netucate.Return").Attribute("FirstName").Value : string.Empty;
                string surname = response.Root.Element("netucate.Return").Attribute("LastName") != null ? response.Root.Element("netucate.Return").Attribute("LastName").Value : string.Empty;
                string email = response.Root.Element("netucate.Return").Attribute("Email") != null ? response.Root.Element("netucate.Return").Attribute("Email").Value : string.Empty;
                return new NetucateUserV3(userID, userName, firstname, surname, email, VirtualClassRoomUserRoleType.user);
            }
            else
                return null;
        }

        /// <summary>
        /// The login name is first passed through the mandator-specific ConvertLoginName, so
        /// lookups must use the same conversion as adds. The result is the EncryptedUserID of the
        /// first netucate.Return carrying one. It is an empty string on failure, and null if the
        /// call succeeds but no element has that attribute.
        /// </summary>
        public string GetUserID(string userName, string mandatorName)
        {
            string userID = string.Empty;

            StringBuilder request = LoadRequestXml("GetUserIDV3.xml");

            request.Replace("$userName$", EscapeXml(VirtualClassRoomHelper.ConvertLoginName(userName, _mandator, mandatorName)));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
                userID = response.Root.Descendants("netucate.Return").Where(elem => elem.Attribute("EncryptedUserID") != null).Select(elem => elem.Attribute("EncryptedUserID").Value).FirstOrDefault();

            return userID;
        }

        public string GetUserID(IVirtualClassRoomUser netucateUser, string mandatorName)
        {
            return GetUserID(netucateUser.UserName, mandatorName);
        }

        public List<IVirtualClassRoomUser> GetUsersList()
        {
            return new List<IVirtualClassRoomUser>();
        }

        public bool DeleteUser(string userID)
        {
            StringBuilder request = LoadRequestXml("DeleteUserV3.xml");

            request.Replace("$userID$", EscapeXml(userID));

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        public bool DeleteUser(IVirtualClassRoomUser netucateUser)
        {
            return DeleteUser(netucateUser.UserID);
        }

        /// <summary>
        /// The URL is read from the CDATA node directly under netucate.Return; SingleOrDefault
        /// throws if the response holds more than one such node.
        /// </summary>
        public string GetUploadUserPictureURL(string userID)
        {
            StringBuilder request = LoadRequestXml("GetUploadUserPictureURLV3.xml");

            request.Replace("$userID$", EscapeXml(userID));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
            {
                XCData UploadURL = response.DescendantNodes().OfType<XCData>().Where(node => node.Parent.Name == "netucate.Return").SingleOrDefault();
                return UploadURL.Value;
            }
            return string.Empty;
        }

        public string GetUploadUserPictureURL(IVirtualClassRoomUser netucateUser)
        {
            return GetUploadUserPictureURL(netucateUser.UserID);
        }

        /// <summary>
        /// On success, the remote ActivityID is written back into the caller's object through the
        /// ref parameter; on failure the object is left unchanged and false is returned.
        /// </summary>
        public bool AddActivity(ref IVirtualClassRoomActivity VirtualClassRoomActivity)
        {
            StringBuilder request = LoadRequestXml("AddActivityV3.xml");

            // The activity type is sent as its enum name in lower case.
            request.Replace("$activityType$", VirtualClassRoomActivity.ActivityType.ToString().ToLower());
            request.Replace("$title$", EscapeXml(VirtualClassRoomActivity.Title));
            request.Replace("$description$", EscapeXml(VirtualClassRoomActivity.Description));

            // An empty OwnerID or LeaderID removes the whole attribute, quotes included, so the
            // request omits it instead of sending an empty value; the removal text must match the
            // template exactly.
            if (String.IsNullOrEmpty(VirtualClassRoomActivity.OwnerID))
                request.Replace("OwnerID=\"$ownerID$\"", "");
            else
                request.Replace("$ownerID$", EscapeXml(VirtualClassRoomActivity.OwnerID));

            if (String.IsNullOrEmpty(VirtualClassRoomActivity.LeaderID))
                request.Replace("LeaderID=\"$leaderID$\"", "");
            else
                request.Replace("$leaderID$", EscapeXml(VirtualClassRoomActivity.LeaderID));

            XDocument response = DoRequest(request.ToString());

            if (!CheckResponse(response))
                return false;

            VirtualClassRoomActivity.ActivityID = response.Root.Element("netucate.Return").Attribute("ActivityID").Value;
            return true;
        }

        /// <summary>
        /// Unlike AddActivity, only OwnerID is dropped when empty. LeaderID is always substituted,
        /// and a null leader becomes an empty attribute because StringBuilder.Replace removes the
        /// placeholder when the new value is null.
        /// </summary>
        public bool EditActivity(IVirtualClassRoomActivity VirtualClassRoomActivity)
        {
            StringBuilder request = LoadRequestXml("EditActivityV3.xml");

            request.Replace("$activityID$", EscapeXml(VirtualClassRoomActivity.ActivityID));
            request.Replace("$title$", EscapeXml(VirtualClassRoomActivity.Title));
            request.Replace("$description$", EscapeXml(VirtualClassRoomActivity.Description));

            if (String.IsNullOrEmpty(VirtualClassRoomActivity.OwnerID))
                request.Replace("OwnerID=\"$ownerID$\"", "");
            else
                request.Replace("$ownerID$", EscapeXml(VirtualClassRoomActivity.OwnerID));

            request.Replace("$leaderID$", EscapeXml(VirtualClassRoomActivity.LeaderID));

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        /// <summary>
        /// Reads the first child element of netucate.Return and copies only the attributes that are
        /// present. ActivityType must match an enum member name exactly, because Enum.Parse is
        /// case-sensitive here; AddActivity sends the name in lower case. ActivityID is not set on
        /// the result.
        /// </summary>
        public IVirtualClassRoomActivity GetActivity(string activityID)
        {
            StringBuilder request = LoadRequestXml("GetActivityV3.xml");

            request.Replace("$activityID$", EscapeXml(activityID));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
            {
                XElement netucateActivityNode = response.Root.Elements("netucate.Return").Elements().First();

                VirtualClassRoomActivity netucateActivity = new VirtualClassRoomActivity();
                if (netucateActivityNode.Attribute("ActivityType") != null)
                    netucateActivity.ActivityType = (VirtualClassRoomActivityType)Enum.Parse(typeof(VirtualClassRoomActivityType), netucateActivityNode.Attribute("ActivityType").Value);
                if (netucateActivityNode.Attribute("Title") != null)
                    netucateActivity.Title = netucateActivityNode.Attribute("Title").Value;
                if (netucateActivityNode.Attribute("Description") != null)
                    netucateActivity.Description = netucateActivityNode.Attribute("Description").Value;
                if (netucateActivityNode.Attribute("OwnerID") != null)
                    netucateActivity.OwnerID = netucateActivityNode.Attribute("OwnerID").Value;
                if (netucateActivityNode.Attribute("LeaderID") != null)
                    netucateActivity.LeaderID = netucateActivityNode.Attribute("LeaderID").Value;

                return netucateActivity;
            }
            else
                return null;
        }

        public bool DeleteActivity(string activityID)
        {
            StringBuilder request = LoadRequestXml("DeleteActivityV3.xml");

            request.Replace("$activityID$", EscapeXml(activityID));

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        public bool DeleteActivity(IVirtualClassRoomActivity VirtualClassRoomActivity)
        {
            // ActivityID is already a string here; the ToString call just passes the same value
            // on.
            return DeleteActivity(VirtualClassRoomActivity.ActivityID.ToString());
        }

        /// <summary>
        /// Only single schedules send Duration and JoinBuffer; for every other schedule type both
        /// attributes are stripped from the template, quotes included.
        /// </summary>
        public bool EditActivitySchedule(VirtualClassRoomActivitySchedule VirtualClassRoomActivitySchedule)
        {
            StringBuilder request = LoadRequestXml("EditActivityScheduleV3.xml");

            request.Replace("$activityID$", EscapeXml(VirtualClassRoomActivitySchedule.ActivityID));
            request.Replace("$scheduleType$", VirtualClassRoomActivitySchedule.ScheduleType.ToString());

            if (VirtualClassRoomActivitySchedule.StartDate != null)
                request.Replace("$startDate$", VirtualClassRoomActivitySchedule.StartDateToString);
            else
                request.Replace("StartDate=\"$startDate$\"", "");

            if (VirtualClassRoomActivitySchedule.ScheduleType == NetucateActivtyScheduleType.single)
            {
                request.Replace("$duration$", VirtualClassRoomActivitySchedule.Duration.ToString());
                request.Replace("$joinBuffer$", VirtualClassRoomActivitySchedule.JoinBuffer.ToString());
            }
            else
            {
                request.Replace("Duration=\"$duration$\"", "");
                request.Replace("JoinBuffer=\"$joinBuffer$\"", "");
            }

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        /// <summary>
        /// ScheduleType must be present and match an enum name. StartDate, Duration and JoinBuffer
        /// are parsed only for single schedules, with DateTime.Parse using the current culture, so
        /// other types come back with default values in those fields.
        /// </summary>
        public VirtualClassRoomActivitySchedule GetActivitySchedule(string activityID)
        {
            StringBuilder request = LoadRequestXml("GetActivityScheduleV3.xml");

            request.Replace("$activityID$", EscapeXml(activityID));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
            {
                XElement responseSchedule = response.Root.Element("netucate.Return").Elements().ElementAt(0);
                VirtualClassRoomActivitySchedule netucateActivitySchedule = new VirtualClassRoomActivitySchedule();
                netucateActivitySchedule.ScheduleType = (NetucateActivtyScheduleType)Enum.Parse(typeof(NetucateActivtyScheduleType), responseSchedule.Attribute("ScheduleType").Value);
                if (netucateActivitySchedule.ScheduleType == NetucateActivtyScheduleType.single)
                {
                    netucateActivitySchedule.StartDate = DateTime.Parse(responseSchedule.Attribute("StartDate").Value);
                    netucateActivitySchedule.Duration = int.Parse(responseSchedule.Attribute("Duration").Value);
                    netucateActivitySchedule.JoinBuffer = int.Parse(responseSchedule.Attribute("JoinBuffer").Value);
                }
                return netucateActivitySchedule;
            }
            else
                return null;
        }

        /// <summary>
        /// Flags are sent as the literal strings yes and no, which is the form the service uses in
        /// its replies too.
        /// </summary>
        public bool RegisterUser(string activityID, string userID, string groupID, bool isTrainer, bool isAssistant, bool sendIniviteEmail)
        {
            StringBuilder request = LoadRequestXml("RegisterUserV3.xml");

            request.Replace("$activityID$", EscapeXml(activityID));
            request.Replace("$userID$", EscapeXml(userID));
            request.Replace("$isAssistant$", isAssistant?"yes":"no");
            request.Replace("$sendIniviteEmail$", sendIniviteEmail ? "yes" : "no");

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        public bool UnregisterUser(string activityID, string userID)
        {
            StringBuilder request = LoadRequestXml("UnregisterUserV3.xml");

            request.Replace("$activityID$", EscapeXml(activityID));
            request.Replace("$userID$", EscapeXml(userID));

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        /// <summary>
        /// Each registered entry becomes a user carrying only its ID, with instructor role when
        /// IsAssistant is exactly yes and user role otherwise. On failure the list is empty, so
        /// callers tell failure from no registrations only through LastError.
        /// </summary>
        public List<IVirtualClassRoomUser> GetRegisteredUsers(string activityID)
        {
            List<IVirtualClassRoomUser> users = new List<IVirtualClassRoomUser>();

            StringBuilder request = LoadRequestXml("GetRegisteredUsersV3.xml");

            request.Replace("$activityID$", EscapeXml(activityID));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
            {
                foreach (XElement registeredUser in response.Root.Elements("netucate.Return").Elements())
                {
                    string userID = registeredUser.Attribute("UserID").Value;
                    string isAssistent = registeredUser.Attribute("IsAssistant").Value;
                    users.Add(new NetucateUserV3(userID, null, null, null, null, (isAssistent == "yes") ? VirtualClassRoomUserRoleType.instructor : VirtualClassRoomUserRoleType.user));
                }
            }

            return users;
        }

        /// <summary>
        /// Issues one extra GetActivity request per listed activity, so N registrations cost N+1
        /// round trips. Activities that fail to load are skipped silently, and because each
        /// GetActivity resets the error fields, LastError afterwards reflects only the last of
        /// those calls.
        /// </summary>
        public List<IVirtualClassRoomActivity> GetUserRegistration(string userID, VirtualClassRoomUserRoleType userRoleType, bool includedExpired)
        {
            List<IVirtualClassRoomActivity> activities = new List<IVirtualClassRoomActivity>();

            StringBuilder request = LoadRequestXml("GetUserRegistrationV3.xml");

            request.Replace("$userID$", EscapeXml(userID));
            request.Replace("$userRoleType$", userRoleType.ToString());
            request.Replace("$includeExpired$", includedExpired ? "yes" : "no");

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
            {
                foreach (var activityNode in response.Root.Elements("netucate.Return").Elements())
                {
                    IVirtualClassRoomActivity activity = GetActivity(activityNode.Attribute("ActivityID").Value);
                    if (activity != null)
                    {
                        // GetActivity does not fill ActivityID from its response, so the ID from
                        // the registration entry is copied in here.
                        activity.ActivityID = activityNode.Attribute("ActivityID").Value;
                        activities.Add(activity);
                    }
                }
            }

            return activities;
        }

        /// <summary>
        /// Returns the text content of the first netucate.Return, or an empty string when the
        /// request fails.
        /// </summary>
        public string GetLoginURL(string userID)
        {
            StringBuilder request = LoadRequestXml("GetLoginURLV3.xml");

            request.Replace("$userID$", EscapeXml(userID));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
                return response.Root.Descendants("netucate.Return").First().Value;
            else
                return string.Empty;
        }

        public string GetJoinURL(string activityID, string userID)
        {
            StringBuilder request = LoadRequestXml("GetJoinURLV3.xml");

            request.Replace("$activityID$", EscapeXml(activityID));
            request.Replace("$userID$", EscapeXml(userID));

            XDocument response = DoRequest(request.ToString());

            if (CheckResponse(response))
                return response.Root.Descendants("netucate.Return").First().Value;
            else
                return string.Empty;
        }

        public string BuildJoinURL(string sessionCode)
        {
            return string.Empty;
        }

        public bool SetPassword(IVirtualClassRoomUser netucateUser, string mandatorName)
        {
            return SetPassword(netucateUser.UserName, mandatorName);
        }

        /// <summary>
        /// Reuses the edit-user template, filling only the converted login name and a password from
        /// GetPasswordForUser for the mandator's service version.
        /// </summary>
        public bool SetPassword(string userName, string mandatorName)
        {
            StringBuilder request = LoadRequestXml("EditUserV3.xml");

            request.Replace("$loginName$", EscapeXml(VirtualClassRoomHelper.ConvertLoginName(userName, _mandator, mandatorName)));
            request.Replace("$password$", EscapeXml(VirtualClassRoomHelper.GetPasswordForUser(userName, _mandator.NetucateVersion)));

            // Only modify the password, no other attributes
            request.Replace(MOREATTRIBUTES, "");

            XDocument response = DoRequest(request.ToString());

            return CheckResponse(response);
        }

        #region BO
        /// <summary>
        /// Entry point for the long-term operation; it runs a sync that edits only users whose data
        /// differ.
        /// </summary>
        public override void Run(LongTermOperationFeedbackDelegate feedback)
        {
            SyncUsers(false, feedback);
        }


        public void SyncUsers(bool forceWrite)
        {
            SyncUsers(forceWrite, null);
        }
        public void SyncUsers()
        {
            SyncUsers(false);
        }
        /// <summary>
        /// For each local user row, the method looks up the remote ID. With no ID, it adds the
        /// user, but only when both first and last name are non-empty. With an ID, it fetches the
        /// remote record, compares name, first name, last name and email, and sends an edit when
        /// anything differs or forceWrite is set. Failures are counted and logged with LastError,
        /// and the final feedback message includes that count.
        /// </summary>
        public void SyncUsers(bool forceWrite, LongTermOperationFeedbackDelegate feedback)
        {
            int count = 0;
            int errors = 0;

            // Fetches the mandator's users as one DataTable; the loop reads its loginName, email,
            // firstName, lastName and mandator_name columns.
            DataTable users = BOUser.GetUsers(_mandator.Id, _user, BOUser.SortSpec.CodeNameAsc, 1, int.MaxValue, "%",
                null, null, null, ref count, null);
            
            if (feedback != null)
                OnProgress(0, _mandator.ResourceString("BizObject.Netucate.NetucateAPI.GetUserList"), feedback);

            errors = 0;
            count = 0;
            foreach (DataRow dr in users.Rows)
            {
                string userName = dr["loginName"].ToString();
                string email = dr["email"].ToString().Trim();
                string firstName = dr["firstName"].ToString().Trim();
                string lastName = dr["lastName"].ToString().Trim();
                string mandatorName = dr["mandator_name"].ToString();
                string userID = GetUserID(userName, mandatorName);
                // A null or empty ID from the lookup counts as "not on the remote side", including
                // when the lookup itself failed.
                if (string.IsNullOrEmpty(userID))
                {
                    // Add new user
                    if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
                    {
                        NetucateUserV3 user = new NetucateUserV3(userName, firstName, lastName);
                        // The remote service gets a placeholder address when the local email is
                        // empty.
                        user.Email = string.IsNullOrEmpty(email) ? "noone@netucate.net" : email;
                        if (string.IsNullOrEmpty(AddUser(user, mandatorName)))
                        {
                            errors++;
                            log.Warn(string.Format("problems creating user {0}: {1}", user.UserName, _lastError));
                        }
                    }
                    else
                    {
                        log.Warn(string.Format("Not possible to add user with loginName {0} because ", userName) + (string.IsNullOrEmpty(firstName) ? "firstName is empty " : string.Empty) + (string.IsNullOrEmpty(lastName) ? " lastName is empty" : string.Empty));
                    }

                }
                else
                {
                    // User alreday exists. Has something changed?
                    bool userChanged = forceWrite;
                    IVirtualClassRoomUser user = GetUser(userID);
                    if (user == null)
                    {
                        errors++;
                        log.Warn(string.Format("problems reading user {0}: {1}", userName, _lastError));
                    }
                    else
                    {
                    // An empty local email is always treated as a change, so such users are
                    // re-edited on every sync with the placeholder address.
                    if (string.IsNullOrEmpty(email))
                    {
                        userChanged = true;
                        email = "noone@netucate.net";
                    }
                    // The remote name is compared with the converted login name, but the
                    // unconverted local name is what gets stored on the user object passed to
                    // EditUser.
                    if (user.UserName != VirtualClassRoomHelper.ConvertLoginName(userName, _mandator, mandatorName)) { userChanged = true; user.UserName = userName; }
                    if (user.FirstName != firstName) { userChanged = true; user.FirstName = firstName; }
                    if (user.Surname != lastName) { userChanged = true; user.Surname = lastName; }
                    if (user.Email != email) { userChanged = true; user.Email = email; }

                    if (userChanged)
                        if (!EditUser(user, mandatorName))
                        {
                            errors++;
                            log.Warn(string.Format("problems editing user {0}: {1}", user.UserName, _lastError));
                        }
                    }
                }
                count++;
                // Progress is reported every tenth row as a percentage of all rows; for example,
                // row 30 of 200 gives (int)(100.0 * 30 / 200) = 15.
                if (count % 10 == 0 && feedback != null)
                    OnProgress((int)(100.0 * count / users.Rows.Count), _mandator.ResourceString("BizObject.Netucate.NetucateAPI.CreateUpdateUsers"), feedback);
            }

            if (feedback != null)
                OnProgress(0, _mandator.ResourceString("BizObject.Netucate.NetucateAPI.DeleteUsers"), feedback);


            count = 0;
            if (feedback != null)
            {
                // The warning text is used as a format string with the error count as its single
                // argument.
                if (errors > 0)
                    OnFinish(string.Format(_mandator.ResourceString("BizObject.Netucate.NetucateAPI.SyncDoneWithWarningsErrors"), errors), null, feedback);
                else
                    OnFinish(_mandator.ResourceString("BizObject.Netucate.NetucateAPI.SyncDone"), null, feedback);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Posts the XML body to the mandator's API URL and parses the whole reply into an
        /// XDocument. Any exception is logged and stored in _lastError with code -9998, and null is
        /// returned; that covers network failures, timeouts, the WebException raised for an HTTP
        /// error status, and malformed XML. The finally block closes the response on success and on
        /// failure alike.
        /// </summary>
        private XDocument DoRequest(string xmlRequest)
        {
            // Clearing the error fields first means a later success never shows an earlier error.
            _lastError = string.Empty;
            _lastErrorCode = 0;

            WebResponse webResponse = null;
            try
            {
                WebRequest request = WebRequest.Create(_mandator.NetucateAPIUrl);
                
                request.Timeout = _requestTimeout;
                
                request.Method = "POST";

                // Closing the writer flushes the body into the request stream, so it must happen
                // before GetResponse.
                StreamWriter sw = new StreamWriter(request.GetRequestStream());
                sw.Write(xmlRequest);
                sw.Close();

                webResponse = request.GetResponse();
                return XDocument.Load(webResponse.GetResponseStream());
            }
            catch (Exception ex)
            {
                log.Warn(ex);
                _lastError = ex.Message;
                _lastErrorCode = -9998;
            }
            finally
            {
                if (webResponse != null)
                    webResponse.Close();
            }

            return null;
        }

        /// <summary>
        /// The resource name is the assembly name plus ".Netucate.Resources." plus the file name;
        /// for assembly X and AddUserV3.xml it is "X.Netucate.Resources.AddUserV3.xml". A missing
        /// resource yields a null stream, and the StreamReader constructor then throws
        /// ArgumentNullException.
        /// </summary>
        private StringBuilder LoadRequestXml(string name)
        {
            Assembly _assembly;
            _assembly = Assembly.GetExecutingAssembly();
            string assemblyName = _assembly.GetName().Name;
            string resourceName = assemblyName + ".Netucate.Resources." + name;
            StreamReader sr = new StreamReader(_assembly.GetManifestResourceStream(resourceName));
            StringBuilder request = new StringBuilder(sr.ReadToEnd());
            sr.Close();

            // Credentials are filled into every template; a placeholder a template does not
            // contain is left untouched.
            request.Replace("$registrarName$", EscapeXml(_mandator.NetucateRegistrarName));
            request.Replace("$registrarPassword$", EscapeXml(_mandator.NetucateRegistrarPassword));
            request.Replace("$customerId$", EscapeXml(_mandator.NetucateCustomerId));

            return request;
        }

        /// <summary>
        /// SecurityElement.Escape turns &lt;, &gt;, &amp;, " and ' into entities, so values can sit
        /// inside quoted attributes of the template; null passes through unchanged.
        /// </summary>
        private static string EscapeXml(string value)
        {
            return value == null ? null : SecurityElement.Escape(value);
        }

        /// <summary>
        /// Returns true only if the root is netucate.API.Response and its first child carries an
        /// ErrorID that parses to zero. For example, ErrorID="0" gives true. ErrorID="12" goes to
        /// the response overload of SetLastError, and an absent or non-numeric ErrorID sets -9994.
        /// A null response returns false without touching the error DoRequest already stored.
        /// </summary>
        private bool CheckResponse(XDocument response)
        {
            // If there was no response_Xml...
            if (response == null)
                return false;

            // Get root node of the response xml
            XElement responseResult = response.Root.Elements().First();

            // Check version
            if (response.Root.Name != "netucate.API.Response")
                return SetLastError("Unknown response root node", -9997);

            // Check success of operation
            int retCode = -9994;
            // The ErrorID is read from the first child of the root, whatever that child's name is.
            if (responseResult.Attribute("ErrorID") != null && !String.IsNullOrEmpty(responseResult.Attribute("ErrorID").Value))
            {
                try
                {
                    // SetLastError does not throw, so returning from it inside the try never
                    // reaches the catch, which only handles a failed parse.
                    retCode = Int32.Parse(responseResult.Attribute("ErrorID").Value);
                    if (retCode != 0)
                        return SetLastError("Error response: ", response);
                }
                catch
                {
                    return SetLastError("Unable to read the response ErrorID", -9994);
                }
            }
            else
                return SetLastError("Unable to read the response ErrorID", -9994);

            return retCode == 0;
        }

        /// <summary>
        /// Always returns false, so failure paths can return its result directly.
        /// </summary>
        private bool SetLastError(string lastError, int lastErrorCode)
        {
            _lastError = lastError;
            _lastErrorCode = lastErrorCode;

            return false;
        }

        /// <summary>
        /// When the root has exactly one netucate.Result element, that element's text is appended
        /// to the prefix and its ErrorID becomes the code, or -9999 if the ErrorID does not parse.
        /// With zero or several such elements, only the prefix is stored and the code stays 0.
        /// </summary>
        private bool SetLastError(string lastError, XDocument response)
        {
            _lastErrorCode = 0;

            if (response != null)
            {
                List<XElement> responseResults = response.Root.Elements("netucate.Result").ToList();
                if (responseResults != null && responseResults.Count() == 1)
                {
                    _lastError = lastError + responseResults[0].Value;

                    if (responseResults[0].Attribute("ErrorID") != null)
                    {
                        try
                        {
                            _lastErrorCode = Int32.Parse(responseResults[0].Attribute("ErrorID").Value);
                        }
                        catch
                        {
                            _lastErrorCode = -9999;
                        }
                    }

                    return false;
                }
            }

            _lastError = lastError;
            return false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Message of the most recent request's failure, or empty after a success; each DoRequest
        /// call resets it.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }
        }

        /// <summary>
        /// Zero after a success; negative values are set by this class for transport and parsing
        /// failures, and other values come from the service's ErrorID.
        /// </summary>
        public int LastErrorCode
        {
            get { return _lastErrorCode; }
        }
         #endregion

        #region Not Supported Methods
        /// <summary>
        /// Each member in this region throws NotSupportedException, so callers using
        /// IVirtualClassRoomAPI must not call these members on this implementation.
        /// </summary>
        public List<int> GetRoomSizes(ref IVirtualClassRoomActivity virtualClassRoomActivity)
        {
            throw new NotSupportedException();
        }

        public int UploadFile(string fileName, byte[] dataBytes, string folder, string type)
        {
            throw new NotSupportedException();
        }

        public XDocument GetGroupFolders(string groupID)
        {
            throw new NotSupportedException();
        }

        public XDocument GetSessionsRecording(string start, string end, string groupID, string customerID)
        {
            throw new NotSupportedException();
        }

        public XDocument GetSessionUsersRecording(string start, string end, string groupID, string customerID)
        {
            throw new NotSupportedException();
        }

        public bool UploadUserPicture(string userID, string filename, string file, string type)
        {
            throw new NotSupportedException();
        }

        public bool DeleteFile(int nodeID)
        {
            throw new NotSupportedException();
        }

        public bool DeleteGroup(int groupID)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
