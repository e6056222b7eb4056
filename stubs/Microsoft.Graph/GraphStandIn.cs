// Stand-in for the Microsoft Graph service (https://graph.microsoft.com/v1.0), which can't be reached from here.
// It keeps in memory, per tenant, what the requests of Veldabex create and answers them as Graph would (JSON in
// and out, Graph's error codes), for the requests Veldabex makes:
// - online meetings of a user: create (id, joinWebUrl), list by $filter=JoinWebUrl eq '...', update (also the
//   attendee PATCH Veldabex sends itself), delete, attendance reports and their records;
// - chats: create (id, webUrl), get, rename, delete, members add/list/remove;
// - the directory: users and groups, their delta queries (pages with @odata.nextLink, then @odata.deltaLink; with
//   its $deltatoken the changes since; $deltatoken=latest: none, only the link), a user, a user's groups (memberOf),
//   a group's members, with $select.
// The tenant is the one the access token names (claim "tid" of the JWT that the sign-in stand-in, stubs/SignIn,
// issues); a request without a bearer token is refused (401). Users and groups get into a tenant only through
// GraphStandIn.Tenant(id).AddUser/AddGroup/... (a test's own calls); meetings and chats only through requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// The in-memory Microsoft Graph service: the tenants and the handling of the HTTP requests.
    /// </summary>
    public static class GraphStandIn
    {
        private static readonly Dictionary<string, GraphTenant> Tenants = new Dictionary<string, GraphTenant>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The tenant with that id (made when first named).</summary>
        public static GraphTenant Tenant(string tenantId)
        {
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                throw new ArgumentException("A tenant id is needed.", nameof(tenantId));
            }
            lock (Tenants)
            {
                GraphTenant tenant;
                if (!Tenants.TryGetValue(tenantId, out tenant))
                {
                    tenant = new GraphTenant(tenantId);
                    Tenants.Add(tenantId, tenant);
                }
                return tenant;
            }
        }

        internal static async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync().ConfigureAwait(false);
            try
            {
                var tenantId = TenantOfToken(request);
                var url = request.RequestUri;
                if (url == null || !url.AbsoluteUri.StartsWith(GraphServiceClient.BaseUrl + "/", StringComparison.OrdinalIgnoreCase))
                {
                    throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", $"Invalid version or host: {url}");
                }
                var segments = url.AbsolutePath.Substring("/v1.0/".Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString).ToArray();
                var query = ParseQuery(url.Query);
                var json = string.IsNullOrWhiteSpace(body) ? null : JObject.Parse(body);
                var tenant = Tenant(tenantId);
                JObject answer;
                lock (tenant)
                {
                    answer = tenant.Handle(request.Method.Method.ToUpperInvariant(), segments, query, json);
                }
                return Answer(answer == null ? HttpStatusCode.NoContent : request.Method == HttpMethod.Post ? HttpStatusCode.Created : HttpStatusCode.OK, answer);
            }
            catch (GraphError e)
            {
                return Answer(e.Status, new JObject
                {
                    ["error"] = new JObject
                    {
                        ["code"] = e.Code,
                        ["message"] = e.Message,
                        ["innerError"] = new JObject { ["date"] = DateTime.UtcNow.ToString("s"), ["request-id"] = Guid.NewGuid().ToString() }
                    }
                });
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                return Answer(HttpStatusCode.BadRequest, new JObject { ["error"] = new JObject { ["code"] = "BadRequest", ["message"] = "Invalid request body: " + e.Message } });
            }
        }

        private static HttpResponseMessage Answer(HttpStatusCode status, JObject json)
        {
            var response = new HttpResponseMessage(status);
            if (json != null)
            {
                response.Content = new StringContent(json.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            }
            return response;
        }

        /// <summary>The tenant ("tid") of the bearer token, a JWT.</summary>
        private static string TenantOfToken(HttpRequestMessage request)
        {
            var authorization = request.Headers.Authorization;
            if (authorization == null || !"Bearer".Equals(authorization.Scheme, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(authorization.Parameter))
            {
                throw new GraphError(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken", "Access token is empty.");
            }
            try
            {
                // Only the token's middle part is decoded; its signature, issuer and audience are
                // never checked, so any well-formed JWT with a "tid" claim is accepted, unlike the
                // real Graph service, which rejects tokens it cannot validate.
                var payload = authorization.Parameter.Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                var tenantId = (string)claims["tid"];
                var expires = (long?)claims["exp"];
                if (string.IsNullOrEmpty(tenantId))
                {
                    throw new FormatException("no tid");
                }
                if (expires.HasValue && DateTimeOffset.FromUnixTimeSeconds(expires.Value) < DateTimeOffset.UtcNow)
                {
                    throw new GraphError(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken", "Lifetime validation failed, the token is expired.");
                }
                return tenantId;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is Newtonsoft.Json.JsonException || e is ArgumentException)
            {
                throw new GraphError(HttpStatusCode.Unauthorized, "InvalidAuthenticationToken", "IDX14100: JWT is not well formed.");
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                result[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
            return result;
        }
    }

    /// <summary>An error answer of Graph.</summary>
    internal sealed class GraphError : Exception
    {
        public GraphError(HttpStatusCode status, string code, string message)
            : base(message)
        {
            Status = status;
            Code = code;
        }

        public HttpStatusCode Status { get; }

        public string Code { get; }
    }

    /// <summary>
    /// One tenant of the Graph stand-in: its directory (users, groups, memberships, with a change counter for the
    /// delta queries), the online meetings of its users and its chats.
    /// </summary>
    public sealed class GraphTenant
    {
        private const string Base = GraphServiceClient.BaseUrl;

        private readonly Dictionary<string, DirectoryEntry> users = new Dictionary<string, DirectoryEntry>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DirectoryEntry> groups = new Dictionary<string, DirectoryEntry>(StringComparer.OrdinalIgnoreCase);
        private readonly List<MembershipChange> membershipChanges = new List<MembershipChange>();
        private readonly Dictionary<string, JObject> meetings = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<JObject>> attendanceReports = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, JObject> chats = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<JObject>> chatMembers = new Dictionary<string, List<JObject>>();
        private long changeCounter;

        internal GraphTenant(string id)
        {
            Id = id;
            PageSize = 100;
        }

        public string Id { get; }

        /// <summary>The most objects on one page of a collection or delta query (Graph's default: 100).</summary>
        public int PageSize { get; set; }

        // What a test puts into the directory

        /// <summary>Adds a user (a new id when it has none) and returns its id.</summary>
        public string AddUser(User user)
        {
            lock (this)
            {
                var json = GraphJson.ToJson(user);
                json["id"] = user.Id ?? Guid.NewGuid().ToString();
                json["@odata.type"] = "#microsoft.graph.user";
                var id = (string)json["id"];
                users[id] = new DirectoryEntry(json, ++changeCounter);
                return id;
            }
        }

        /// <summary>Changes the properties of a user that the given one sets.</summary>
        public void UpdateUser(User user)
        {
            lock (this)
            {
                var entry = Find(users, user.Id, "user");
                entry.Json.Merge(GraphJson.ToJson(user));
                entry.Changed = ++changeCounter;
            }
        }

        /// <summary>Deletes a user (its memberships end too).</summary>
        public void DeleteUser(string userId)
        {
            lock (this)
            {
                var entry = Find(users, userId, "user");
                foreach (var group in groups.Values.Where(g => !g.Deleted && g.Members.Contains(entry.Id)))
                {
                    RemoveMember(group, entry.Id);
                }
                entry.Deleted = true;
                entry.Changed = ++changeCounter;
            }
        }

        /// <summary>Adds a group with these members (ids of users) and returns its id.</summary>
        public string AddGroup(Group group, params string[] memberIds)
        {
            lock (this)
            {
                var json = GraphJson.ToJson(group);
                json["id"] = group.Id ?? Guid.NewGuid().ToString();
                json["@odata.type"] = "#microsoft.graph.group";
                var entry = new DirectoryEntry(json, ++changeCounter);
                groups[entry.Id] = entry;
                foreach (var memberId in memberIds ?? new string[0])
                {
                    AddGroupMember(entry.Id, memberId);
                }
                return entry.Id;
            }
        }

        public void AddGroupMember(string groupId, string userId)
        {
            lock (this)
            {
                var group = Find(groups, groupId, "group");
                var user = Find(users, userId, "user");
                if (group.Members.Add(user.Id))
                {
                    group.Changed = ++changeCounter;
                    membershipChanges.Add(new MembershipChange(group.Id, user.Id, false, group.Changed));
                }
            }
        }

        public void RemoveGroupMember(string groupId, string userId)
        {
            lock (this)
            {
                RemoveMember(Find(groups, groupId, "group"), userId);
            }
        }

        /// <summary>Adds an attendance report with its records to the meeting that has this join URL (as Teams does after a meeting).</summary>
        public void AddAttendanceReport(string joinWebUrl, MeetingAttendanceReport report, IEnumerable<AttendanceRecord> records)
        {
            lock (this)
            {
                var meeting = meetings.Values.FirstOrDefault(m => (string)m["joinWebUrl"] == joinWebUrl);
                if (meeting == null)
                {
                    throw new ArgumentException($"No meeting with the join URL {joinWebUrl}.", nameof(joinWebUrl));
                }
                var json = GraphJson.ToJson(report);
                json["id"] = report.Id ?? Guid.NewGuid().ToString();
                json["attendanceRecords"] = new JArray((records ?? new AttendanceRecord[0]).Select(r =>
                {
                    var record = GraphJson.ToJson(r);
                    record["id"] = r.Id ?? Guid.NewGuid().ToString();
                    return record;
                }));
                var meetingId = (string)meeting["id"];
                if (!attendanceReports.ContainsKey(meetingId))
                {
                    attendanceReports[meetingId] = new List<JObject>();
                }
                attendanceReports[meetingId].Add(json);
            }
        }

        private void RemoveMember(DirectoryEntry group, string userId)
        {
            if (group.Members.Remove(userId))
            {
                group.Changed = ++changeCounter;
                membershipChanges.Add(new MembershipChange(group.Id, userId, true, group.Changed));
            }
        }

        private static DirectoryEntry Find(Dictionary<string, DirectoryEntry> entries, string idOrName, string kind)
        {
            DirectoryEntry entry;
            if (idOrName != null && entries.TryGetValue(idOrName, out entry) && !entry.Deleted)
            {
                return entry;
            }
            // a user is also found by its user principal name
            entry = entries.Values.FirstOrDefault(e => !e.Deleted && string.Equals((string)e.Json["userPrincipalName"], idOrName, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                throw new GraphError(HttpStatusCode.NotFound, "Request_ResourceNotFound", $"Resource '{idOrName}' does not exist or one of its queried reference-property objects are not present.");
            }
            return entry;
        }

        // The requests

        internal JObject Handle(string method, string[] path, Dictionary<string, string> query, JObject body)
        {
            string Segment(int i) => i < path.Length ? path[i] : null;
            var root = Segment(0);
            if (root == "users" && path.Length == 2 && Segment(1) == "delta" && method == "GET")
            {
                return Delta(users, "users", query, null);
            }
            if (root == "groups" && path.Length == 2 && Segment(1) == "delta" && method == "GET")
            {
                return Delta(groups, "groups", query, GroupMembersDelta);
            }
            if (root == "users" && path.Length >= 2)
            {
                var user = Find(users, Segment(1), "user");
                if (path.Length == 2 && method == "GET")
                {
                    return Select(user.Json, query);
                }
                if (path.Length == 3 && Segment(2) == "memberOf" && method == "GET")
                {
                    // Only groups are listed here, whereas Graph's memberOf also returns the
                    // directory roles and administrative units the user belongs to.
                    return Page(groups.Values.Where(g => !g.Deleted && g.Members.Contains(user.Id)).Select(g => Select(g.Json, query)).ToList(), path, query);
                }
                if (Segment(2) == "onlineMeetings")
                {
                    return OnlineMeetings(method, user, path.Skip(3).ToArray(), query, body);
                }
                if (Segment(2) == "chats" && path.Length >= 4)
                {
                    var chat = FindChat(Segment(3));
                    if (!chatMembers[(string)chat["id"]].Any(m => (string)m["userId"] == user.Id))
                    {
                        throw new GraphError(HttpStatusCode.NotFound, "NotFound", $"The user {user.Id} is not a member of the chat {chat["id"]}.");
                    }
                    return Chats(method, chat, path.Skip(4).ToArray(), query, body);
                }
            }
            if (root == "groups" && path.Length == 3 && Segment(2) == "members" && method == "GET")
            {
                var group = Find(groups, Segment(1), "group");
                return Page(group.Members.Select(id => users[id]).Select(u => Select(u.Json, query)).ToList(), path, query);
            }
            if (root == "chats" && path.Length == 1 && method == "POST")
            {
                return CreateChat(body);
            }
            if (root == "chats" && path.Length >= 2)
            {
                return Chats(method, FindChat(Segment(1)), path.Skip(2).ToArray(), query, body);
            }
            throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", $"Resource not found for the segment '{string.Join("/", path)}'.");
        }

        // Online meetings

        private JObject OnlineMeetings(string method, DirectoryEntry organizer, string[] path, Dictionary<string, string> query, JObject body)
        {
            if (path.Length == 0 && method == "POST")
            {
                return CreateMeeting(organizer, body);
            }
            if (path.Length == 0 && method == "GET")
            {
                string filter;
                var match = query.TryGetValue("$filter", out filter) ? Regex.Match(filter, @"^\s*JoinWebUrl\s+eq\s+'(.*)'\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline) : Match.Empty;
                if (!match.Success)
                {
                    throw new GraphError(HttpStatusCode.BadRequest, "General", "Filter expression expected - /onlineMeetings?$filter={ParameterName} eq '{id}'.");
                }
                var joinWebUrl = match.Groups[1].Value.Replace("''", "'");
                return Page(meetings.Values.Where(m => (string)m["organizerId"] == organizer.Id && (string)m["joinWebUrl"] == joinWebUrl).Select(Meeting).ToList(), null, query);
            }
            JObject meeting;
            if (!meetings.TryGetValue(path[0], out meeting) || (string)meeting["organizerId"] != organizer.Id)
            {
                throw new GraphError(HttpStatusCode.NotFound, "NotFound", $"The online meeting {path[0]} was not found.");
            }
            if (path.Length == 1 && method == "GET")
            {
                return Meeting(meeting);
            }
            if (path.Length == 1 && method == "PATCH")
            {
                SetMeeting(meeting, body);
                return Meeting(meeting);
            }
            if (path.Length == 1 && method == "DELETE")
            {
                meetings.Remove(path[0]);
                attendanceReports.Remove(path[0]);
                return null;
            }
            if (path[1] == "attendanceReports" && method == "GET")
            {
                List<JObject> reports;
                attendanceReports.TryGetValue(path[0], out reports);
                reports = reports ?? new List<JObject>();
                if (path.Length == 2)
                {
                    return Page(reports.Select(r => Without(r, "attendanceRecords")).ToList(), null, query);
                }
                var report = reports.FirstOrDefault(r => (string)r["id"] == path[2]);
                if (report == null)
                {
                    throw new GraphError(HttpStatusCode.NotFound, "NotFound", $"The attendance report {path[2]} was not found.");
                }
                if (path.Length == 3)
                {
                    return Without(report, "attendanceRecords");
                }
                if (path.Length == 4 && path[3] == "attendanceRecords")
                {
                    return Page(((JArray)report["attendanceRecords"]).Cast<JObject>().Select(r => (JObject)r.DeepClone()).ToList(), null, query);
                }
            }
            throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "Resource not found for the segment '" + string.Join("/", path) + "'.");
        }

        private JObject CreateMeeting(DirectoryEntry organizer, JObject body)
        {
            if (body == null)
            {
                throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "Empty Payload. JSON content expected.");
            }
            var key = Guid.NewGuid().ToString("N");
            var meeting = new JObject
            {
                ["@odata.type"] = "#microsoft.graph.onlineMeeting",
                ["id"] = "MSo" + key,
                ["organizerId"] = organizer.Id,
                ["creationDateTime"] = DateTimeOffset.UtcNow.ToString("o"),
                ["joinWebUrl"] = $"https://teams.microsoft.com/l/meetup-join/19%3ameeting_{key}%40thread.v2/0?context=%7b%22Tid%22%3a%22{Id}%22%2c%22Oid%22%3a%22{organizer.Id}%22%7d",
                ["subject"] = null,
                ["participants"] = new JObject
                {
                    ["organizer"] = new JObject { ["identity"] = new JObject { ["user"] = Identity(organizer) }, ["role"] = "presenter", ["upn"] = organizer.Json["userPrincipalName"] },
                    ["attendees"] = new JArray()
                }
            };
            SetMeeting(meeting, body);
            meetings[(string)meeting["id"]] = meeting;
            return Meeting(meeting);
        }

        /// <summary>Sets the meeting's properties that the request names; the attendees (when named) replace the old ones.</summary>
        private void SetMeeting(JObject meeting, JObject body)
        {
            foreach (var property in body.Properties())
            {
                switch (property.Name)
                {
                    case "id":
                    case "@odata.type":
                    case "joinWebUrl":
                    case "organizerId":
                        break;
                    case "participants":
                        var attendees = property.Value["attendees"];
                        if (attendees != null && attendees.Type == JTokenType.Array)
                        {
                            meeting["participants"]["attendees"] = new JArray(attendees.Select(Attendee));
                        }
                        break;
                    default:
                        meeting[property.Name] = property.Value.DeepClone();
                        break;
                }
            }
        }

        /// <summary>
        /// An attendee as Graph keeps it: a user of the tenant (by id or user principal name) with its identity, else a
        /// person outside of it by the name alone, who may not present.
        /// </summary>
        private JObject Attendee(JToken attendee)
        {
            var id = (string)attendee.SelectToken("identity.user.id");
            var upn = (string)attendee["upn"];
            var role = ((string)attendee["role"] ?? "attendee").ToLowerInvariant();
            var user = users.Values.FirstOrDefault(u => !u.Deleted && (string.Equals(u.Id, id, StringComparison.OrdinalIgnoreCase)
                || (id == null && upn != null && string.Equals((string)u.Json["userPrincipalName"], upn, StringComparison.OrdinalIgnoreCase))));
            if (user == null && id != null)
            {
                throw new GraphError(HttpStatusCode.NotFound, "NotFound", $"The user {id} was not found in the tenant.");
            }
            if (user == null && role != "attendee")
            {
                throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "Assigning 'presenter' or 'coorganizer' role to non AAD attendees is not allowed.");
            }
            return new JObject
            {
                ["identity"] = new JObject
                {
                    ["user"] = user != null
                        ? Identity(user)
                        : new JObject { ["id"] = null, ["displayName"] = upn, ["identityProvider"] = "None" }
                },
                ["role"] = role,
                ["upn"] = user != null ? user.Json["userPrincipalName"] : upn
            };
        }

        private JObject Identity(DirectoryEntry user)
        {
            return new JObject
            {
                ["id"] = user.Id,
                ["displayName"] = user.Json["displayName"],
                ["tenantId"] = Id,
                ["identityProvider"] = "AAD"
            };
        }

        private static JObject Meeting(JObject meeting)
        {
            return Without(meeting, "organizerId");
        }

        // Chats

        private JObject FindChat(string chatId)
        {
            JObject chat;
            if (chatId == null || !chats.TryGetValue(chatId, out chat))
            {
                throw new GraphError(HttpStatusCode.NotFound, "NotFound", $"Chat {chatId} was not found.");
            }
            return chat;
        }

        private JObject CreateChat(JObject body)
        {
            if (body == null || !string.Equals((string)body["chatType"], "group", StringComparison.OrdinalIgnoreCase) && !string.Equals((string)body["chatType"], "oneOnOne", StringComparison.OrdinalIgnoreCase))
            {
                throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "The chatType must be 'group' or 'oneOnOne'.");
            }
            var members = body["members"] as JArray;
            if (members == null || members.Count == 0)
            {
                throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "A chat needs its members.");
            }
            var key = Guid.NewGuid().ToString("N");
            var id = $"19:{key}@thread.v2";
            var now = DateTimeOffset.UtcNow.ToString("o");
            var chat = new JObject
            {
                ["@odata.type"] = "#microsoft.graph.chat",
                ["id"] = id,
                ["topic"] = body["topic"],
                ["createdDateTime"] = now,
                ["lastUpdatedDateTime"] = now,
                ["chatType"] = ((string)body["chatType"]).ToLowerInvariant() == "group" ? "group" : "oneOnOne",
                ["webUrl"] = $"https://teams.microsoft.com/l/chat/19%3a{key}%40thread.v2/0?tenantId={Id}",
                ["tenantId"] = Id
            };
            var chatMemberList = members.Select(ChatMember).ToList();
            chats[id] = chat;
            chatMembers[id] = chatMemberList;
            return (JObject)chat.DeepClone();
        }

        private JObject Chats(string method, JObject chat, string[] path, Dictionary<string, string> query, JObject body)
        {
            var chatId = (string)chat["id"];
            if (path.Length == 0 && method == "GET")
            {
                return (JObject)chat.DeepClone();
            }
            if (path.Length == 0 && method == "PATCH")
            {
                if (body?["topic"] != null)
                {
                    if ((string)chat["chatType"] != "group")
                    {
                        throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "Only the topic of a group chat can be changed.");
                    }
                    chat["topic"] = body["topic"];
                    chat["lastUpdatedDateTime"] = DateTimeOffset.UtcNow.ToString("o");
                }
                return (JObject)chat.DeepClone();
            }
            if (path.Length == 0 && method == "DELETE")
            {
                chats.Remove(chatId);
                chatMembers.Remove(chatId);
                return null;
            }
            if (path[0] == "members")
            {
                var members = chatMembers[chatId];
                if (path.Length == 1 && method == "GET")
                {
                    return Page(members.Select(m => (JObject)m.DeepClone()).ToList(), null, query);
                }
                if (path.Length == 1 && method == "POST")
                {
                    // a user who is a member already stays the member he is
                    var member = ChatMember(body);
                    var existing = members.FirstOrDefault(m => (string)m["userId"] == (string)member["userId"]);
                    if (existing == null)
                    {
                        members.Add(member);
                    }
                    return (JObject)(existing ?? member).DeepClone();
                }
                if (path.Length == 2)
                {
                    var member = members.FirstOrDefault(m => (string)m["id"] == path[1]);
                    if (member == null)
                    {
                        throw new GraphError(HttpStatusCode.NotFound, "NotFound", $"The member {path[1]} was not found in the chat.");
                    }
                    if (method == "GET")
                    {
                        return (JObject)member.DeepClone();
                    }
                    if (method == "DELETE")
                    {
                        members.Remove(member);
                        return null;
                    }
                }
            }
            throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "Resource not found for the segment '" + string.Join("/", path) + "'.");
        }

        /// <summary>A chat member as Graph keeps it, from the request's "user@odata.bind" (users('id or user principal name')) or userId.</summary>
        private JObject ChatMember(JToken request)
        {
            var bind = (string)request?["user@odata.bind"];
            var match = bind == null ? Match.Empty : Regex.Match(bind, @"/users(?:\('([^']*)'\)|/([^/?]+))\s*$");
            var userKey = match.Success ? (match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value) : (string)request?["userId"];
            if (string.IsNullOrEmpty(userKey))
            {
                throw new GraphError(HttpStatusCode.BadRequest, "BadRequest", "A member needs user@odata.bind.");
            }
            var user = Find(users, userKey, "user");
            var roles = request["roles"] as JArray ?? new JArray();
            return new JObject
            {
                ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                ["id"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("1#" + user.Id + "#" + Guid.NewGuid().ToString("N"))),
                ["roles"] = new JArray(roles.Select(r => (string)r)),
                ["displayName"] = user.Json["displayName"],
                ["visibleHistoryStartDateTime"] = "0001-01-01T00:00:00Z",
                ["userId"] = user.Id,
                ["email"] = user.Json["mail"] ?? user.Json["userPrincipalName"],
                ["tenantId"] = Id
            };
        }

        // The directory's delta queries

        /// <summary>
        /// A page of the delta query of users or groups. Without a token: every object; with $deltatoken=N: the objects
        /// changed since change N (deleted ones with "@removed"); $deltatoken=latest: nothing. The pages are
        /// $skiptoken=from.to.offset; the last one has the @odata.deltaLink with the next $deltatoken.
        /// </summary>
        private JObject Delta(Dictionary<string, DirectoryEntry> entries, string collection, Dictionary<string, string> query, Func<DirectoryEntry, long, JToken> extra)
        {
            long from, to;
            int offset = 0;
            string token;
            if (query.TryGetValue("$skiptoken", out token))
            {
                var parts = token.Split('.');
                if (parts.Length != 3 || !long.TryParse(parts[0], out from) || !long.TryParse(parts[1], out to) || !int.TryParse(parts[2], out offset))
                {
                    throw new GraphError(HttpStatusCode.BadRequest, "Request_BadRequest", "Invalid skip token.");
                }
            }
            else if (query.TryGetValue("$deltatoken", out token))
            {
                to = changeCounter;
                if (token == "latest")
                {
                    from = to;
                }
                else if (!token.StartsWith("d") || !long.TryParse(token.Substring(1), out from) || from > to)
                {
                    throw new GraphError(HttpStatusCode.BadRequest, "Request_BadRequest", "Badly formed token.");
                }
            }
            else
            {
                from = -1;
                to = changeCounter;
            }

            // from -1: the first synchronisation, without the deleted ones
            var changed = entries.Values
                .Where(e => e.Changed <= to && (from < 0 ? !e.Deleted : e.Changed > from))
                .OrderBy(e => e.Changed)
                .ToList();
            var page = new JArray(changed.Skip(offset).Take(PageSize).Select(e =>
            {
                if (e.Deleted)
                {
                    return new JObject { ["@odata.type"] = e.Json["@odata.type"], ["id"] = e.Id, ["@removed"] = new JObject { ["reason"] = "deleted" } };
                }
                var json = Select(e.Json, query);
                var more = extra?.Invoke(e, from);
                if (more != null)
                {
                    json[((JProperty)more).Name] = ((JProperty)more).Value;
                }
                return json;
            }));
            var answer = new JObject { ["@odata.context"] = $"{Base}/$metadata#{collection}", ["value"] = page };
            string select;
            var selectQuery = query.TryGetValue("$select", out select) ? "&$select=" + Uri.EscapeDataString(select) : string.Empty;
            if (offset + PageSize < changed.Count)
            {
                answer["@odata.nextLink"] = $"{Base}/{collection}/delta?$skiptoken={from}.{to}.{offset + PageSize}{selectQuery}";
            }
            else
            {
                answer["@odata.deltaLink"] = $"{Base}/{collection}/delta?$deltatoken=d{to}{selectQuery}";
            }
            return answer;
        }

        /// <summary>"members@delta" of a group: all its members, or (since a change) the members added or removed since.</summary>
        private JToken GroupMembersDelta(DirectoryEntry group, long from)
        {
            JArray members;
            if (from < 0)
            {
                members = new JArray(group.Members.Select(id => new JObject { ["@odata.type"] = "#microsoft.graph.user", ["id"] = id }));
            }
            else
            {
                members = new JArray(membershipChanges
                    .Where(c => c.GroupId == group.Id && c.Changed > from && c.Changed <= group.Changed)
                    .GroupBy(c => c.MemberId)
                    .Select(g => g.OrderBy(c => c.Changed).Last())
                    .Select(c => c.Removed
                        ? new JObject { ["@odata.type"] = "#microsoft.graph.user", ["id"] = c.MemberId, ["@removed"] = new JObject { ["reason"] = "deleted" } }
                        : new JObject { ["@odata.type"] = "#microsoft.graph.user", ["id"] = c.MemberId }));
            }
            return members.Count == 0 ? null : new JProperty("members@delta", members);
        }

        // Answers

        /// <summary>A page of a collection (the next ones by $skiptoken=offset).</summary>
        private JObject Page(List<JObject> items, string[] path, Dictionary<string, string> query)
        {
            int offset = 0;
            string token;
            if (query.TryGetValue("$skiptoken", out token) && !int.TryParse(token, out offset))
            {
                throw new GraphError(HttpStatusCode.BadRequest, "Request_BadRequest", "Invalid skip token.");
            }
            var answer = new JObject { ["value"] = new JArray(items.Skip(offset).Take(PageSize)) };
            // Only callers that pass a path get an @odata.nextLink. Meeting lists, attendance
            // reports, attendance records and chat members are cut at PageSize with no link. Graph
            // marks a cut collection with @odata.nextLink, so here items past the first page are
            // lost without any sign.
            if (path != null && offset + PageSize < items.Count)
            {
                string select;
                var selectQuery = query.TryGetValue("$select", out select) ? "&$select=" + Uri.EscapeDataString(select) : string.Empty;
                answer["@odata.nextLink"] = $"{Base}/{string.Join("/", path.Select(Uri.EscapeDataString))}?$skiptoken={offset + PageSize}{selectQuery}";
            }
            return answer;
        }

        /// <summary>The object with the properties that $select names (and its id and type), or all of them.</summary>
        private static JObject Select(JObject json, Dictionary<string, string> query)
        {
            string select;
            // With no $select, every stored property is returned. Graph returns only a default set
            // of properties for users and groups unless $select asks for more, so code that reads
            // a property it never selected can work here and get null from Graph.
            if (!query.TryGetValue("$select", out select) || string.IsNullOrWhiteSpace(select))
            {
                return (JObject)json.DeepClone();
            }
            var names = new HashSet<string>(select.Split(',').Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase) { "id", "@odata.type" };
            var result = new JObject();
            foreach (var property in json.Properties().Where(p => names.Contains(p.Name)))
            {
                result[property.Name] = property.Value.DeepClone();
            }
            return result;
        }

        private static JObject Without(JObject json, string name)
        {
            var copy = (JObject)json.DeepClone();
            copy.Remove(name);
            return copy;
        }

        private sealed class DirectoryEntry
        {
            public DirectoryEntry(JObject json, long changed)
            {
                Json = json;
                Changed = changed;
            }

            public string Id => (string)Json["id"];

            public JObject Json { get; }

            public long Changed { get; set; }

            public bool Deleted { get; set; }

            /// <summary>The ids of a group's member users.</summary>
            public HashSet<string> Members { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        private sealed class MembershipChange
        {
            public MembershipChange(string groupId, string memberId, bool removed, long changed)
            {
                GroupId = groupId;
                MemberId = memberId;
                Removed = removed;
                Changed = changed;
            }

            public string GroupId { get; }

            public string MemberId { get; }

            public bool Removed { get; }

            public long Changed { get; }
        }
    }
}
