// The netucate part of the virtual class room stand-in: the commands of netucate's API V3 ("netucate.API.Request" with a
// netucate.Registrar element and one command element) that Veldabex's NetucateAPIV3 sends, over what it keeps in memory.
// Every answer is a "netucate.API.Response" whose first element, netucate.Result, carries ErrorID (0: done) and the
// message, followed by the netucate.Return of the command.
using System.Globalization;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Veldabex.Stubs.VirtualClassRoom;

sealed class Netucate(Options options)
{
    // netucate's error ids that the stand-in answers
    static readonly Dictionary<int, string> Errors = new()
    {
        [1] = "Authentication failed: unknown registrar or wrong password",
        [2] = "Unknown customer",
        [3] = "Unknown command",
        [4] = "Missing or invalid attribute",
        [101] = "User not found",
        [102] = "Login name already exists",
        [201] = "Activity not found",
        [202] = "User is not registered for the activity",
    };

    sealed class NetucateError(int id, string attribute = null) : Exception(Errors[id] + (attribute == null ? string.Empty : ": " + attribute))
    {
        public int Id { get; } = id;
    }

    sealed class User
    {
        public string Id, LoginName, Password, FirstName, LastName, Email;
        public byte[] Picture;
    }

    sealed class Activity
    {
        public string Id, Type, Title, Description, OwnerId, LeaderId, ScheduleType = "open", StartDate;
        public int Duration, JoinBuffer;
        public Dictionary<string, bool> Registered = new(); // user id -> is assistant
    }

    readonly object _lock = new();
    readonly Dictionary<string, User> _users = new();
    readonly Dictionary<string, Activity> _activities = new();
    readonly Dictionary<string, (string userId, string activityId)> _codes = new(); // activity id null: login code
    int _nextActivity = 5001;

    public string Handle(XDocument document, string baseUrl)
    {
        XElement[] elements = document.Root.Elements().ToArray();
        XElement registrar = elements.FirstOrDefault(e => e.Name == "netucate.Registrar");
        XElement command = elements.FirstOrDefault(e => e.Name != "netucate.Registrar");
        try
        {
            if (document.Root.Name != "netucate.API.Request" || command == null)
                throw new NetucateError(3);
            if ((string)registrar?.Attribute("Name") != options.Registrar || (string)registrar?.Attribute("Password") != options.Password)
                throw new NetucateError(1);
            if ((string)registrar.Attribute("CustomerID") != options.Customer)
                throw new NetucateError(2);
            object answer;
            lock (_lock)
            {
                answer = Operate(command, baseUrl);
            }
            return Response(0, "OK", answer);
        }
        catch (NetucateError error)
        {
            return Response(error.Id, error.Message, null);
        }
    }

    object Operate(XElement command, string baseUrl)
    {
        string Attr(string name) => (string)command.Attribute(name) ?? string.Empty;
        string Required(string name) => Attr(name).Length > 0 ? Attr(name) : throw new NetucateError(4, name);
        bool YesNo(string name) => Attr(name) switch { "yes" => true, "no" or "" => false, _ => throw new NetucateError(4, name) };
        XElement Return(object content) => new("netucate.Return", content);

        switch (command.Name.LocalName)
        {
            case "netucate.User.Add":
            {
                var user = new User { LoginName = Required("LoginName"), Password = Required("Password"), FirstName = Attr("FirstName"), LastName = Attr("LastName"), Email = Attr("Email") };
                if (FindLogin(user.LoginName) != null) throw new NetucateError(102, user.LoginName);
                user.Id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
                _users[user.Id] = user;
                return Return(new XAttribute("EncryptedUserID", user.Id));
            }
            case "netucate.User.Edit":
            {
                // the user by its id; a request that names no known id (a password change) names the user by its login name
                User user = _users.GetValueOrDefault(Attr("UserID")) ?? FindLogin(Required("LoginName")) ?? throw new NetucateError(101, Attr("LoginName"));
                string login = Attr("LoginName");
                if (login.Length > 0 && !string.Equals(login, user.LoginName, StringComparison.OrdinalIgnoreCase) && FindLogin(login) != null)
                    throw new NetucateError(102, login);
                if (login.Length > 0) user.LoginName = login;
                if (Attr("Password").Length > 0) user.Password = Attr("Password");
                if (command.Attribute("FirstName") != null) user.FirstName = Attr("FirstName");
                if (command.Attribute("LastName") != null) user.LastName = Attr("LastName");
                if (command.Attribute("Email") != null) user.Email = Attr("Email");
                return null;
            }
            case "netucate.User.Get":
            {
                User user = GetUser(Attr("UserID"));
                return Return(new object[] { new XAttribute("EncryptedUserID", user.Id), new XAttribute("UserName", user.LoginName),
                    new XAttribute("FirstName", user.FirstName), new XAttribute("LastName", user.LastName), new XAttribute("Email", user.Email) });
            }
            case "netucate.User.GetID":
            {
                User user = FindLogin(Required("LoginName")) ?? throw new NetucateError(101, Attr("LoginName"));
                return Return(new XAttribute("EncryptedUserID", user.Id));
            }
            case "netucate.User.Delete":
            {
                User user = GetUser(Attr("UserID"));
                _users.Remove(user.Id);
                foreach (Activity activity in _activities.Values) activity.Registered.Remove(user.Id);
                foreach (var code in _codes.Where(c => c.Value.userId == user.Id).ToList()) _codes.Remove(code.Key);
                return null;
            }
            case "netucate.User.GetUploadPictureURL":
                return Return(new XCData(baseUrl + "picture?user=" + Uri.EscapeDataString(GetUser(Attr("UserID")).Id)));
            case "netucate.User.GetRegistration":
            {
                User user = GetUser(Attr("UserID"));
                bool leading = Attr("UserRoleType") switch { "user" => false, "assistant" or "instructor" => true, _ => throw new NetucateError(4, "UserRoleType") };
                bool expired = YesNo("IncludeExpired");
                return Return(_activities.Values
                    .Where(a => leading ? a.LeaderId == user.Id || a.Registered.GetValueOrDefault(user.Id) : a.Registered.TryGetValue(user.Id, out bool assistant) && !assistant)
                    .Where(a => expired || !Expired(a))
                    .Select(a => new XElement("netucate.Activity", new XAttribute("ActivityID", a.Id))));
            }
            case "netucate.User.GetLoginURL":
                return Return(baseUrl + "login?code=" + NewCode(GetUser(Attr("UserID")).Id, null));

            case "netucate.Activity.Add":
            {
                var activity = new Activity { Id = (_nextActivity++).ToString(CultureInfo.InvariantCulture), Type = ActivityType(Required("ActivityType")), Title = Required("Title"), Description = Attr("Description") };
                activity.OwnerId = OptionalUser(Attr("OwnerID"));
                activity.LeaderId = OptionalUser(Attr("LeaderID"));
                _activities[activity.Id] = activity;
                return Return(new XAttribute("ActivityID", activity.Id));
            }
            case "netucate.Activity.Edit":
            {
                Activity activity = GetActivity(Attr("ActivityID"));
                activity.Title = Required("Title");
                activity.Description = Attr("Description");
                if (command.Attribute("OwnerID") != null) activity.OwnerId = OptionalUser(Attr("OwnerID"));
                activity.LeaderId = OptionalUser(Attr("LeaderID"));
                return null;
            }
            case "netucate.Activity.Get":
            {
                Activity a = GetActivity(Attr("ActivityID"));
                return Return(new XElement("netucate.Activity", new XAttribute("ActivityID", a.Id), new XAttribute("ActivityType", a.Type), new XAttribute("Title", a.Title),
                    new XAttribute("Description", a.Description), a.OwnerId == null ? null : new XAttribute("OwnerID", a.OwnerId), a.LeaderId == null ? null : new XAttribute("LeaderID", a.LeaderId)));
            }
            case "netucate.Activity.Delete":
            {
                Activity activity = GetActivity(Attr("ActivityID"));
                _activities.Remove(activity.Id);
                foreach (var code in _codes.Where(c => c.Value.activityId == activity.Id).ToList()) _codes.Remove(code.Key);
                return null;
            }
            case "netucate.Activity.EditSchedule":
            {
                Activity activity = GetActivity(Attr("ActivityID"));
                string type = Required("ScheduleType");
                if (type != "open" && type != "single") throw new NetucateError(4, "ScheduleType");
                if (type == "single")
                {
                    if (!DateTime.TryParse(Required("StartDate"), CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out DateTime start)) throw new NetucateError(4, "StartDate");
                    if (!int.TryParse(Required("Duration"), out int duration) || duration <= 0) throw new NetucateError(4, "Duration");
                    if (!int.TryParse(Attr("JoinBuffer").Length > 0 ? Attr("JoinBuffer") : "0", out int buffer) || buffer < 0) throw new NetucateError(4, "JoinBuffer");
                    (activity.StartDate, activity.Duration, activity.JoinBuffer) = (start.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture), duration, buffer);
                }
                else
                {
                    (activity.StartDate, activity.Duration, activity.JoinBuffer) = (null, 0, 0);
                }
                activity.ScheduleType = type;
                return null;
            }
            case "netucate.Activity.GetSchedule":
            {
                Activity a = GetActivity(Attr("ActivityID"));
                return Return(new XElement("netucate.Schedule", new XAttribute("ScheduleType", a.ScheduleType),
                    a.ScheduleType == "single" ? new object[] { new XAttribute("StartDate", a.StartDate), new XAttribute("Duration", a.Duration), new XAttribute("JoinBuffer", a.JoinBuffer) } : null));
            }
            case "netucate.Activity.RegisterUser":
            {
                Activity activity = GetActivity(Attr("ActivityID"));
                User user = GetUser(Attr("UserID"));
                activity.Registered[user.Id] = YesNo("IsAssistant");
                YesNo("SendInviteEmail"); // no mail leaves the stand-in
                return null;
            }
            case "netucate.Activity.UnregisterUser":
            {
                Activity activity = GetActivity(Attr("ActivityID"));
                User user = GetUser(Attr("UserID"));
                if (!activity.Registered.Remove(user.Id)) throw new NetucateError(202, user.Id);
                return null;
            }
            case "netucate.Activity.GetRegisteredUsers":
                return Return(GetActivity(Attr("ActivityID")).Registered.Select(r =>
                    new XElement("netucate.User", new XAttribute("UserID", r.Key), new XAttribute("IsAssistant", r.Value ? "yes" : "no"))));
            case "netucate.Activity.GetJoinURL":
            {
                Activity activity = GetActivity(Attr("ActivityID"));
                User user = GetUser(Attr("UserID"));
                if (!activity.Registered.ContainsKey(user.Id) && activity.LeaderId != user.Id) throw new NetucateError(202, user.Id);
                return Return(baseUrl + "join?code=" + NewCode(user.Id, activity.Id));
            }
            default:
                throw new NetucateError(3);
        }
    }

    public bool StorePicture(string userId, byte[] picture)
    {
        lock (_lock)
        {
            if (userId == null || !_users.TryGetValue(userId, out User user)) return false;
            user.Picture = picture;
            return true;
        }
    }

    /// <summary>What a join or login code is for; null for an unknown code.</summary>
    public string DescribeCode(string code)
    {
        if (string.IsNullOrEmpty(code)) return null;
        lock (_lock)
        {
            if (!_codes.TryGetValue(code, out var target) || !_users.TryGetValue(target.userId, out User user)) return null;
            return target.activityId == null
                ? $"netucate login of user {user.Id} '{user.LoginName}'"
                : $"netucate activity {target.activityId} '{_activities[target.activityId].Title}' for user {user.Id} '{user.LoginName}'";
        }
    }

    public XElement State()
    {
        lock (_lock)
        {
            return new XElement("netucate",
                _users.Values.Select(u => new XElement("user", new XAttribute("id", u.Id), new XAttribute("loginName", u.LoginName), new XAttribute("password", u.Password),
                    new XAttribute("firstName", u.FirstName), new XAttribute("lastName", u.LastName), new XAttribute("email", u.Email))),
                _activities.Values.Select(a => new XElement("activity", new XAttribute("id", a.Id), new XAttribute("type", a.Type), new XAttribute("title", a.Title),
                    new XAttribute("scheduleType", a.ScheduleType),
                    a.Registered.Select(r => new XElement("registered", new XAttribute("userid", r.Key), new XAttribute("isAssistant", r.Value))))));
        }
    }

    User GetUser(string id) => id != null && _users.TryGetValue(id, out User user) ? user : throw new NetucateError(101, id);
    Activity GetActivity(string id) => id != null && _activities.TryGetValue(id, out Activity activity) ? activity : throw new NetucateError(201, id);
    User FindLogin(string login) => _users.Values.FirstOrDefault(u => string.Equals(u.LoginName, login, StringComparison.OrdinalIgnoreCase));
    string OptionalUser(string id) => id.Length == 0 ? null : GetUser(id).Id;

    static string ActivityType(string type) =>
        type is "class" or "meeting" or "conference" or "support" or "recording" ? type : throw new NetucateError(4, "ActivityType");

    static bool Expired(Activity activity) =>
        activity.ScheduleType == "single" && DateTime.Parse(activity.StartDate, CultureInfo.InvariantCulture).AddMinutes(activity.Duration) < DateTime.Now;

    string NewCode(string userId, string activityId)
    {
        string code = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
        _codes[code] = (userId, activityId);
        return code;
    }

    static string Response(int errorId, string message, object answer) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
        new XElement("netucate.API.Response", new XElement("netucate.Result", new XAttribute("ErrorID", errorId), message), answer).ToString(SaveOptions.DisableFormatting);
}
