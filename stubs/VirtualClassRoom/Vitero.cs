// The vitero part of the virtual class room stand-in: the SOAP operations of vitero's web services (user, group, booking,
// licence, sessioncode, cms, mtom, monitoring) that Veldabex's ViteroAPI sends, over what it keeps in memory.
using System.Globalization;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Veldabex.Stubs.VirtualClassRoom;

/// <summary>A vitero error: answered as a SOAP fault "An error occured" with its errorCode.</summary>
sealed class ViteroFault(int code) : Exception($"vitero error {code}")
{
    public int Code { get; } = code;
}

sealed class Vitero(Options options)
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    const string TimeFormat = "yyyyMMddHHmm";

    // vitero's error codes that the stand-in answers
    const int UserUnknown = 53, CustomerUnknown = 101, UserNotOfCustomer = 103, GroupUnknown = 151, GroupExists = 152,
        NotInGroup = 153, InvalidValue = 303, BookingCollision = 501, RoomSizeNotLicensed = 502, BookingInPast = 505,
        BookingUnknown = 506, NodeUnknown = 601, RootFolder = 609, UserNameExists = 51;

    static readonly string[] UserFields = ["locale", "title", "company", "timezone", "phone", "fax", "mobile", "country", "zip", "city", "street"];

    sealed class User
    {
        public int Id;
        public string UserName, Surname, FirstName, Email, Password, Customer, AvatarName;
        public byte[] Avatar;
        public Dictionary<string, string> Fields = new();
    }

    sealed class Group
    {
        public int Id, RootNode;
        public string Name, Customer;
        public Dictionary<int, int> Participants = new(); // user id -> role (0 participant, 1 assistant, 2 team leader)
    }

    sealed class Booking
    {
        public int Id, GroupId, RoomSize, StartBuffer, EndBuffer;
        public DateTime Start, End;
        public string EventName, Code;
        public DateTime From => Start.AddMinutes(-StartBuffer);
        public DateTime To => End.AddMinutes(EndBuffer);
    }

    sealed class Node
    {
        public int Id, Parent, GroupId, DisplayType;
        public string Name;
        public byte[] File; // null for a folder
    }

    sealed class SessionCode
    {
        public string Code;
        public int UserId;
        public int? BookingId;
        public DateTime? Expiration;
    }

    readonly object _lock = new();
    readonly Dictionary<int, User> _users = new();
    readonly Dictionary<int, Group> _groups = new();
    readonly Dictionary<int, Booking> _bookings = new();
    readonly Dictionary<int, Node> _nodes = new();
    readonly List<SessionCode> _codes = new();
    int _nextUser = 1001, _nextGroup = 2001, _nextBooking = 3001, _nextNode = 4001;

    /// <summary>Answers a SOAP request: its status (200, or 500 with a fault) and the response envelope.</summary>
    public (int status, string body) Handle(XDocument envelope, byte[] attachment)
    {
        XElement header = envelope.Root.Element(Soap + "Header");
        string user = header?.Descendants(Wsse + "Username").FirstOrDefault()?.Value;
        string password = header?.Descendants(Wsse + "Password").FirstOrDefault()?.Value;
        if (user != options.Registrar || password != options.Password)
        {
            return (500, Fault("WssSoapFaultException: Authentication of Username Password Token failed", null));
        }

        XElement request = envelope.Root.Element(Soap + "Body")?.Elements().FirstOrDefault()
            ?? throw new FormatException("SOAP request without body element");
        try
        {
            XElement[] answer;
            lock (_lock)
            {
                answer = Operate(request, attachment);
            }
            string name = request.Name.LocalName;
            var response = new XElement(request.Name.Namespace + name.Substring(0, name.Length - "Request".Length) + "Response",
                new XAttribute("xmlns", request.Name.NamespaceName), answer);
            return (200, Envelope(response));
        }
        catch (ViteroFault fault)
        {
            return (500, Fault("An error occured", new XElement("errorDetail",
                new XElement("errorCode", fault.Code), new XElement("request", request.Name.LocalName))));
        }
    }

    XElement[] Operate(XElement request, byte[] attachment)
    {
        XNamespace ns = request.Name.Namespace;
        string Text(string name) => request.Descendants(ns + name).FirstOrDefault()?.Value.Trim() ?? string.Empty;
        int Number(string name) => int.TryParse(Text(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : throw new ViteroFault(InvalidValue);
        XElement E(string name, object content) => new(ns + name, content);

        switch (request.Name.LocalName)
        {
            // users
            case "createUserRequest":
            {
                var user = new User { UserName = Text("username"), Surname = Text("surname"), FirstName = Text("firstname"), Email = Text("email"), Password = Text("password"), Customer = Text("customerid") };
                if (new[] { user.UserName, user.Surname, user.FirstName, user.Email }.Any(string.IsNullOrEmpty))
                    throw new ViteroFault(InvalidValue);
                CheckCustomer(user.Customer);
                if (_users.Values.Any(u => string.Equals(u.UserName, user.UserName, StringComparison.OrdinalIgnoreCase)))
                    throw new ViteroFault(UserNameExists);
                SetFields(user, request, ns);
                user.Id = _nextUser++;
                _users[user.Id] = user;
                return [E("userid", user.Id)];
            }
            case "updateUserRequest":
            {
                User user = GetUser(Number("id"));
                string userName = Text("username");
                if (userName.Length > 0 && !string.Equals(userName, user.UserName, StringComparison.OrdinalIgnoreCase)
                    && _users.Values.Any(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase)))
                    throw new ViteroFault(UserNameExists);
                if (userName.Length > 0) user.UserName = userName;
                if (Text("surname").Length > 0) user.Surname = Text("surname");
                if (Text("firstname").Length > 0) user.FirstName = Text("firstname");
                if (Text("email").Length > 0) user.Email = Text("email");
                SetFields(user, request, ns);
                return [];
            }
            case "getUserListByCustomerRequest":
                CheckCustomer(Text("customerid"));
                return _users.Values.Where(u => u.Customer == Text("customerid")).OrderBy(u => u.Id).Select(u => UserXml(ns, u, false)).ToArray();
            case "getUserRequest":
                return [UserXml(ns, GetUser(Number("userid")), true)];
            case "deleteUserRequest":
            {
                User user = GetUser(Number("userid"));
                _users.Remove(user.Id);
                foreach (Group group in _groups.Values) group.Participants.Remove(user.Id);
                _codes.RemoveAll(c => c.UserId == user.Id);
                return [];
            }
            case "storeAvatarRequest":
            {
                User user = GetUser(Number("userid"));
                try { user.Avatar = Convert.FromBase64String(Text("file")); }
                catch (FormatException) { throw new ViteroFault(InvalidValue); }
                user.AvatarName = Text("filename");
                return [];
            }

            // groups and their participants
            case "createGroupRequest":
            {
                string name = Text("name"), customer = Text("customerid");
                if (name.Length == 0) throw new ViteroFault(InvalidValue);
                CheckCustomer(customer);
                if (_groups.Values.Any(g => g.Customer == customer && g.Name == name)) throw new ViteroFault(GroupExists);
                var group = new Group { Id = _nextGroup++, Name = name, Customer = customer };
                var root = new Node { Id = _nextNode++, GroupId = group.Id, Name = name };
                _nodes[root.Id] = root;
                group.RootNode = root.Id;
                _groups[group.Id] = group;
                return [E("groupid", group.Id)];
            }
            case "getGroupRequest":
            {
                Group group = GetGroup(Number("groupid"));
                return [E("group", new object[] { E("id", group.Id), E("name", group.Name), E("customerid", group.Customer), Participants(ns, group) })];
            }
            case "deleteGroupRequest":
            {
                Group group = GetGroup(Number("groupid"));
                foreach (Booking booking in _bookings.Values.Where(b => b.GroupId == group.Id).ToList()) RemoveBooking(booking);
                foreach (Node node in _nodes.Values.Where(n => n.GroupId == group.Id).ToList()) _nodes.Remove(node.Id);
                _groups.Remove(group.Id);
                return [];
            }
            case "addUserToGroupRequest":
            {
                Group group = GetGroup(Number("groupid"));
                User user = GetUser(Number("userid"));
                if (user.Customer != group.Customer) throw new ViteroFault(UserNotOfCustomer);
                group.Participants.TryAdd(user.Id, 0);
                return [];
            }
            case "changeGroupRoleRequest":
            {
                Group group = GetGroup(Number("groupid"));
                User user = GetUser(Number("userid"));
                int role = Number("role");
                if (role < 0 || role > 3) throw new ViteroFault(InvalidValue);
                if (!group.Participants.ContainsKey(user.Id)) throw new ViteroFault(NotInGroup);
                group.Participants[user.Id] = role;
                return [];
            }
            case "removeUserFromGroupRequest":
            {
                Group group = GetGroup(Number("groupid"));
                User user = GetUser(Number("userid"));
                if (!group.Participants.Remove(user.Id)) throw new ViteroFault(NotInGroup);
                _codes.RemoveAll(c => c.UserId == user.Id && c.BookingId.HasValue && _bookings.TryGetValue(c.BookingId.Value, out var b) && b.GroupId == group.Id);
                return [];
            }
            case "getParticipantListForGroupRequest":
                return Participants(ns, GetGroup(Number("groupid")));

            // rooms and bookings
            case "getBookableRoomsForGroupRequest":
            {
                GetGroup(Number("groupid"));
                (DateTime start, DateTime end) = Slot(Text("start"), Text("end"));
                return [E("rooms", options.Rooms.Keys.OrderBy(s => s).Where(size => FreeRooms(size, start, end, null) > 0).Select(size => E("roomsize", size)))];
            }
            case "getBookingListByGroupAndDateRequest":
            {
                Group group = GetGroup(Number("groupid"));
                (DateTime start, DateTime end) = Slot(Text("start"), Text("end"));
                return [E("bookinglist", _bookings.Values.Where(b => b.GroupId == group.Id && b.Start < end && b.End > start).OrderBy(b => b.Start).Select(b => BookingXml(ns, b)))];
            }
            case "createBookingRequest":
            {
                Group group = GetGroup(Number("groupid"));
                var booking = new Booking { GroupId = group.Id, RoomSize = Number("roomsize"), StartBuffer = Number("startbuffer"), EndBuffer = Number("endbuffer"), EventName = Text("eventname") };
                (booking.Start, booking.End) = Slot(Text("start"), Text("end"));
                CheckBooking(booking);
                booking.Id = _nextBooking++;
                _bookings[booking.Id] = booking;
                return [E("bookingid", booking.Id)];
            }
            case "updateBookingRequest":
            {
                Booking booking = GetBooking(Number("bookingid"));
                var changed = new Booking { Id = booking.Id, GroupId = booking.GroupId, RoomSize = booking.RoomSize, StartBuffer = Number("startbuffer"), EndBuffer = Number("endbuffer") };
                (changed.Start, changed.End) = Slot(Text("start"), Text("end"));
                CheckBooking(changed);
                (booking.Start, booking.End, booking.StartBuffer, booking.EndBuffer) = (changed.Start, changed.End, changed.StartBuffer, changed.EndBuffer);
                if (Text("eventname").Length > 0) booking.EventName = Text("eventname");
                return [];
            }
            case "getBookingByBookingIdRequest":
                return [BookingXml(ns, GetBooking(Number("bookingid")))];
            case "deleteBookingRequest":
                RemoveBooking(GetBooking(Number("bookingid")));
                return [];
            case "getBookingListByUserAndCustomerRequest":
            {
                User user = GetUser(Number("userid"));
                string customer = Text("customerid");
                CheckCustomer(customer);
                (DateTime start, DateTime end) = Slot(Text("start"), Text("end"));
                return [E("bookinglist", _bookings.Values
                    .Where(b => _groups[b.GroupId].Customer == customer && _groups[b.GroupId].Participants.ContainsKey(user.Id) && b.Start >= start && b.Start < end)
                    .OrderBy(b => b.Start).Select(b => BookingXml(ns, b)))];
            }

            // session codes
            case "createBookingSessionCodeRequest":
            {
                Booking booking = GetBooking(Number("bookingid"));
                booking.Code ??= NewCode();
                return [E("code", booking.Code)];
            }
            case "createPersonalBookingSessionCodeRequest":
            {
                User user = GetUser(Number("userid"));
                Booking booking = GetBooking(Number("bookingid"));
                if (!_groups[booking.GroupId].Participants.ContainsKey(user.Id)) throw new ViteroFault(NotInGroup);
                var code = new SessionCode { Code = NewCode(), UserId = user.Id, BookingId = booking.Id };
                _codes.Add(code);
                return [E("code", code.Code)];
            }
            case "getPersonalBookingSessionCodesRequest":
            {
                User user = GetUser(Number("userid"));
                Booking booking = GetBooking(Number("bookingid"));
                return _codes.Where(c => c.UserId == user.Id && c.BookingId == booking.Id)
                    .Select(c => E("sessioncode", new object[] { E("code", c.Code), E("userid", c.UserId), E("bookingid", booking.Id) })).ToArray();
            }
            case "createPersonalUserSessionCodeRequest":
            {
                User user = GetUser(Number("userid"));
                var code = new SessionCode { Code = NewCode(), UserId = user.Id, Expiration = Time(Text("expirationdate")) };
                _codes.Add(code);
                return [E("code", code.Code)];
            }

            // folders and files of a group
            case "getGroupFolderRequest":
                return [FolderXml(ns, _nodes[GetGroup(Number("groupid")).RootNode])];
            case "createFolderRequest":
            {
                Node parent = GetFolder(Number("parentnodeid"));
                if (Text("name").Length == 0) throw new ViteroFault(InvalidValue);
                var folder = new Node { Id = _nextNode++, Parent = parent.Id, GroupId = parent.GroupId, Name = Text("name"), DisplayType = Number("displaytype") };
                _nodes[folder.Id] = folder;
                return [E("nodeid", folder.Id)];
            }
            case "deleteNodeRequest":
            {
                int id = Number("nodeid");
                if (!_nodes.ContainsKey(id)) throw new ViteroFault(NodeUnknown);
                if (_groups.Values.Any(g => g.RootNode == id)) throw new ViteroFault(RootFolder);
                RemoveNode(id);
                return [];
            }
            case "uploadFileRequest":
            {
                Node folder = GetFolder(Number("foldernodeid"));
                if (Text("filename").Length == 0 || attachment == null) throw new ViteroFault(InvalidValue);
                var file = new Node { Id = _nextNode++, Parent = folder.Id, GroupId = folder.GroupId, Name = Text("filename"), File = attachment };
                _nodes[file.Id] = file;
                return [E("nodeid", file.Id)];
            }

            // monitoring: sessions are the bookings of the time slot; nobody ever enters a room of the stand-in
            case "getSessionsRecordingRequest":
            case "getSessionUsersRecordingRequest":
            {
                (DateTime start, DateTime end) = Slot(Text("timeslotstart"), Text("timeslotend"));
                string customer = Text("customerid");
                if (customer.Length > 0) CheckCustomer(customer);
                int? groupId = Text("groupid").Length > 0 ? GetGroup(Number("groupid")).Id : null;
                bool withUsers = request.Name.LocalName == "getSessionUsersRecordingRequest";
                return _bookings.Values.Where(b => (groupId == null || b.GroupId == groupId) && b.Start < end && b.End > start).OrderBy(b => b.Start)
                    .Select(b => E("session", new object[] { E("bookingid", b.Id), E("groupid", b.GroupId), E("start", b.Start.ToString(TimeFormat)), E("end", b.End.ToString(TimeFormat)), withUsers ? E("users", null) : null }))
                    .ToArray();
            }
            default:
                throw new FormatException($"unknown vitero request {request.Name}");
        }
    }

    /// <summary>What a join or login code of the stand-in's start pages is for; null for an unknown code.</summary>
    public string DescribeCode(string code)
    {
        if (string.IsNullOrEmpty(code)) return null;
        lock (_lock)
        {
            Booking booking = _bookings.Values.FirstOrDefault(b => b.Code == code);
            if (booking != null) return $"vitero booking {booking.Id} '{booking.EventName}' ({booking.Start:yyyy-MM-dd HH:mm} - {booking.End:HH:mm})";
            SessionCode personal = _codes.FirstOrDefault(c => c.Code == code);
            if (personal == null || !_users.TryGetValue(personal.UserId, out User user)) return null;
            return personal.BookingId.HasValue
                ? $"vitero booking {personal.BookingId} for user {user.Id} '{user.UserName}'"
                : $"vitero login of user {user.Id} '{user.UserName}'";
        }
    }

    public XElement State()
    {
        lock (_lock)
        {
            return new XElement("vitero",
                _users.Values.Select(u => new XElement("user", new XAttribute("id", u.Id), new XAttribute("username", u.UserName), new XAttribute("surname", u.Surname),
                    new XAttribute("firstname", u.FirstName), new XAttribute("email", u.Email), new XAttribute("password", u.Password ?? string.Empty), new XAttribute("customer", u.Customer),
                    u.Fields.Select(f => new XAttribute(f.Key, f.Value)))),
                _groups.Values.Select(g => new XElement("group", new XAttribute("id", g.Id), new XAttribute("name", g.Name), new XAttribute("customer", g.Customer),
                    g.Participants.Select(p => new XElement("participant", new XAttribute("userid", p.Key), new XAttribute("role", p.Value))))),
                _bookings.Values.Select(b => new XElement("booking", new XAttribute("id", b.Id), new XAttribute("groupid", b.GroupId), new XAttribute("roomsize", b.RoomSize),
                    new XAttribute("start", b.Start.ToString(TimeFormat)), new XAttribute("end", b.End.ToString(TimeFormat)), new XAttribute("eventname", b.EventName ?? string.Empty),
                    new XAttribute("code", b.Code ?? string.Empty))),
                _nodes.Values.Select(n => new XElement(n.File == null ? "folder" : "file", new XAttribute("id", n.Id), new XAttribute("parent", n.Parent), new XAttribute("groupid", n.GroupId), new XAttribute("name", n.Name))),
                _codes.Select(c => new XElement("sessioncode", new XAttribute("code", c.Code), new XAttribute("userid", c.UserId), new XAttribute("bookingid", c.BookingId?.ToString() ?? string.Empty))));
        }
    }

    void CheckCustomer(string customer)
    {
        if (customer != options.Customer) throw new ViteroFault(CustomerUnknown);
    }

    User GetUser(int id) => _users.TryGetValue(id, out User user) ? user : throw new ViteroFault(UserUnknown);
    Group GetGroup(int id) => _groups.TryGetValue(id, out Group group) ? group : throw new ViteroFault(GroupUnknown);
    Booking GetBooking(int id) => _bookings.TryGetValue(id, out Booking booking) ? booking : throw new ViteroFault(BookingUnknown);
    Node GetFolder(int id) => _nodes.TryGetValue(id, out Node node) && node.File == null ? node : throw new ViteroFault(NodeUnknown);

    /// <summary>A booking must lie in the future, in a licensed room size, with a room of that size free for its time and buffers.</summary>
    void CheckBooking(Booking booking)
    {
        if (booking.End <= booking.Start || booking.StartBuffer < 0 || booking.EndBuffer < 0) throw new ViteroFault(InvalidValue);
        if (booking.Start < DateTime.Now) throw new ViteroFault(BookingInPast);
        if (!options.Rooms.ContainsKey(booking.RoomSize)) throw new ViteroFault(RoomSizeNotLicensed);
        if (FreeRooms(booking.RoomSize, booking.From, booking.To, booking.Id) <= 0) throw new ViteroFault(BookingCollision);
    }

    int FreeRooms(int size, DateTime from, DateTime to, int? except) =>
        options.Rooms[size] - _bookings.Values.Count(b => b.Id != except && b.RoomSize == size && b.From < to && b.To > from);

    void RemoveBooking(Booking booking)
    {
        _bookings.Remove(booking.Id);
        _codes.RemoveAll(c => c.BookingId == booking.Id);
    }

    void RemoveNode(int id)
    {
        foreach (Node child in _nodes.Values.Where(n => n.Parent == id).ToList()) RemoveNode(child.Id);
        _nodes.Remove(id);
    }

    static void SetFields(User user, XElement request, XNamespace ns)
    {
        foreach (string field in UserFields)
        {
            XElement value = request.Descendants(ns + field).FirstOrDefault();
            if (value != null) user.Fields[field] = value.Value;
        }
    }

    XElement UserXml(XNamespace ns, User user, bool complete)
    {
        var xml = new XElement(ns + "user", new XElement(ns + "id", user.Id), new XElement(ns + "username", user.UserName),
            new XElement(ns + "surname", user.Surname), new XElement(ns + "firstname", user.FirstName), new XElement(ns + "email", user.Email));
        foreach (string field in UserFields)
        {
            if (complete || user.Fields.ContainsKey(field))
                xml.Add(new XElement(ns + field, user.Fields.GetValueOrDefault(field, string.Empty)));
        }
        if (complete)
            xml.Add(new XElement(ns + "customer", new XElement(ns + "customerid", user.Customer)));
        return xml;
    }

    static XElement[] Participants(XNamespace ns, Group group) =>
        group.Participants.OrderBy(p => p.Key).Select(p => new XElement(ns + "participant", new XElement(ns + "userid", p.Key), new XElement(ns + "role", p.Value))).ToArray();

    static XElement BookingXml(XNamespace ns, Booking booking) =>
        new(ns + "booking", new XElement(ns + "bookingid", booking.Id), new XElement(ns + "groupid", booking.GroupId),
            new XElement(ns + "start", booking.Start.ToString(TimeFormat)), new XElement(ns + "end", booking.End.ToString(TimeFormat)),
            new XElement(ns + "startbuffer", booking.StartBuffer), new XElement(ns + "endbuffer", booking.EndBuffer),
            new XElement(ns + "roomsize", booking.RoomSize), new XElement(ns + "eventname", booking.EventName));

    XElement FolderXml(XNamespace ns, Node folder) =>
        new(ns + "folder", new XElement(ns + "nodeid", folder.Id), new XElement(ns + "name", folder.Name), new XElement(ns + "displaytype", folder.DisplayType),
            _nodes.Values.Where(n => n.Parent == folder.Id).OrderBy(n => n.Id)
                .Select(n => n.File == null ? FolderXml(ns, n) : new XElement(ns + "file", new XElement(ns + "nodeid", n.Id), new XElement(ns + "name", n.Name))));

    static (DateTime start, DateTime end) Slot(string start, string end)
    {
        DateTime from = Time(start) ?? throw new ViteroFault(InvalidValue), to = Time(end) ?? throw new ViteroFault(InvalidValue);
        if (to <= from) throw new ViteroFault(InvalidValue);
        return (from, to);
    }

    static DateTime? Time(string value) =>
        DateTime.TryParseExact(value, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time) ? time : null;

    static string NewCode() => RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 10);

    static string Envelope(XElement content) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
        new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "SOAP-ENV", Soap.NamespaceName),
            new XElement(Soap + "Header"), new XElement(Soap + "Body", content)).ToString(SaveOptions.DisableFormatting);

    static string Fault(string faultString, XElement detail) =>
        Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "SOAP-ENV:Server"), new XElement("faultstring", faultString),
            detail == null ? null : new XElement("detail", detail)));
}
