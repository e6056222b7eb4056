// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph 4.x needs Microsoft.Graph.Core 2.x, which no registry here serves).
// Written from its callers in Veldabex: the client, its request builders, requests, collection pages and options.
// As in the library, a request becomes an HTTP request to https://graph.microsoft.com/v1.0 (JSON body, the
// client's authentication provider adds the access token) that the client's HttpProvider sends; the answer's JSON
// becomes the model objects, a failed one a ServiceException. Microsoft Graph can't be reached from here: the
// HttpProvider hands the requests to the in-memory Graph service of GraphStandIn.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>
    /// The entry point of the request builders (https://graph.microsoft.com/v1.0).
    /// </summary>
    public class GraphServiceClient
    {
        internal const string BaseUrl = "https://graph.microsoft.com/v1.0";

        public GraphServiceClient(IAuthenticationProvider authenticationProvider, HttpProvider httpProvider = null)
        {
            if (authenticationProvider == null)
            {
                throw new ArgumentNullException(nameof(authenticationProvider));
            }
            AuthenticationProvider = authenticationProvider;
            HttpProvider = httpProvider ?? new HttpProvider();
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public HttpProvider HttpProvider { get; }

        public DeltaCollectionRequestBuilder<User, UserRequestBuilder> Users =>
            new DeltaCollectionRequestBuilder<User, UserRequestBuilder>(BaseUrl + "/users", this, url => new UserRequestBuilder(url, this));

        public DeltaCollectionRequestBuilder<Group, GroupRequestBuilder> Groups =>
            new DeltaCollectionRequestBuilder<Group, GroupRequestBuilder>(BaseUrl + "/groups", this, url => new GroupRequestBuilder(url, this));

        public CollectionRequestBuilder<Chat, ChatRequestBuilder> Chats =>
            new CollectionRequestBuilder<Chat, ChatRequestBuilder>(BaseUrl + "/chats", this, url => new ChatRequestBuilder(url, this));

        public CollectionRequestBuilder<Application, ApplicationRequestBuilder> Applications =>
            new CollectionRequestBuilder<Application, ApplicationRequestBuilder>(BaseUrl + "/applications", this, url => new ApplicationRequestBuilder(url, this));
    }

    /// <summary>
    /// Sends the HTTP requests to Microsoft Graph, which here is the in-memory service of <see cref="GraphStandIn"/>.
    /// </summary>
    public class HttpProvider
    {
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            return GraphStandIn.SendAsync(request);
        }
    }

    /// <summary>
    /// A failed call of Microsoft Graph. Like the library's, the message has the form "Code: ...\r\nMessage: ..."
    /// (Veldabex shows the text between "Message:" and the next full stop).
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        public ServiceException(string code, string message, HttpStatusCode statusCode)
            : base($"Code: {code}\r\nMessage: {message}")
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    // Options

    public abstract class Option
    {
        protected Option(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    /// <summary>An HTTP header of a request (e.g. "Prefer").</summary>
    public class HeaderOption : Option
    {
        public HeaderOption(string name, string value)
            : base(name, value)
        {
        }
    }

    /// <summary>A query parameter of a request (e.g. "$deltatoken").</summary>
    public class QueryOption : Option
    {
        public QueryOption(string name, string value)
            : base(name, value)
        {
        }
    }

    // Requests

    public abstract class BaseRequest
    {
        private readonly List<Option> options;

        protected BaseRequest(string requestUrl, GraphServiceClient client, IEnumerable<Option> options)
        {
            Client = client;
            this.options = options == null ? new List<Option>() : options.Where(o => o != null).ToList();

            // the query of a URL (e.g. of a next page's link) becomes query options
            var query = requestUrl.IndexOf('?');
            if (query >= 0)
            {
                foreach (var pair in requestUrl.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = pair.Split(new[] { '=' }, 2);
                    this.options.Add(new QueryOption(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty));
                }
                requestUrl = requestUrl.Substring(0, query);
            }
            RequestUrl = requestUrl;
        }

        /// <summary>The URL of the request, without its query.</summary>
        public string RequestUrl { get; }

        internal GraphServiceClient Client { get; }

        /// <summary>
        /// In this stub, a second Select or Filter replaces an earlier query option of the same
        /// name, including one parsed from the URL. The library's request methods add one more
        /// query option on each call.
        /// </summary>
        protected void AddQueryOption(string name, string value)
        {
            options.RemoveAll(o => o is QueryOption && o.Name == name);
            options.Add(new QueryOption(name, value));
        }

        /// <summary>Sends the request with the object as its JSON body and returns the JSON of the answer (null when it has none).</summary>
        protected async Task<JObject> SendAsync(string method, object body)
        {
            var query = string.Join("&", options.OfType<QueryOption>().Select(o => o.Name + "=" + Uri.EscapeDataString(o.Value ?? string.Empty)));
            var url = query.Length == 0 ? RequestUrl : RequestUrl + "?" + query;
            using (var request = new HttpRequestMessage(new HttpMethod(method), url))
            {
                foreach (var header in options.OfType<HeaderOption>())
                {
                    request.Headers.TryAddWithoutValidation(header.Name, header.Value);
                }
                if (body != null)
                {
                    request.Content = new StringContent(GraphJson.ToJson(body).ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
                }
                await Client.AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
                using (var response = await Client.HttpProvider.SendAsync(request).ConfigureAwait(false))
                {
                    var payload = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var json = string.IsNullOrWhiteSpace(payload) ? null : JObject.Parse(payload);
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = json?["error"];
                        throw new ServiceException((string)error?["code"] ?? response.StatusCode.ToString(), (string)error?["message"] ?? response.ReasonPhrase, response.StatusCode);
                    }
                    return json;
                }
            }
        }
    }

    /// <summary>A request for one object.</summary>
    public class EntityRequest<T> : BaseRequest
    {
        internal EntityRequest(string requestUrl, GraphServiceClient client, IEnumerable<Option> options)
            : base(requestUrl, client, options)
        {
        }

        public async Task<T> GetAsync()
        {
            return GraphJson.FromJson<T>(await SendAsync("GET", null).ConfigureAwait(false));
        }

        public async Task<T> UpdateAsync(T entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            return GraphJson.FromJson<T>(await SendAsync("PATCH", entity).ConfigureAwait(false));
        }

        public Task DeleteAsync()
        {
            return SendAsync("DELETE", null);
        }

        public EntityRequest<T> Select(string value)
        {
            AddQueryOption("$select", value);
            return this;
        }
    }

    /// <summary>A request for a collection: a page of it, or an object added to it.</summary>
    public class CollectionRequest<T> : BaseRequest
    {
        internal CollectionRequest(string requestUrl, GraphServiceClient client, IEnumerable<Option> options)
            : base(requestUrl, client, options)
        {
        }

        public async Task<CollectionPage<T>> GetAsync()
        {
            var json = await SendAsync("GET", null).ConfigureAwait(false);
            var page = new CollectionPage<T>();
            page.AdditionalData = new Dictionary<string, object>();
            foreach (var property in json.Properties())
            {
                if (property.Name == "value")
                {
                    foreach (var item in (JArray)property.Value)
                    {
                        page.Add(GraphJson.FromJson<T>(item));
                    }
                }
                else
                {
                    page.AdditionalData[property.Name] = property.Value.Type == JTokenType.String ? (object)(string)property.Value : property.Value;
                }
            }
            var nextLink = json["@odata.nextLink"];
            if (nextLink != null)
            {
                page.NextPageRequest = new CollectionRequest<T>((string)nextLink, Client, null);
            }
            return page;
        }

        public async Task<T> AddAsync(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            return GraphJson.FromJson<T>(await SendAsync("POST", item).ConfigureAwait(false));
        }

        public CollectionRequest<T> Filter(string value)
        {
            AddQueryOption("$filter", value);
            return this;
        }

        public CollectionRequest<T> Select(string value)
        {
            AddQueryOption("$select", value);
            return this;
        }
    }

    // Collection pages

    /// <summary>
    /// One page of a collection; <see cref="NextPageRequest"/> is null on the last page.
    /// </summary>
    public class CollectionPage<T> : Collection<T>
    {
        public IList<T> CurrentPage => Items;

        public CollectionRequest<T> NextPageRequest { get; internal set; }

        /// <summary>Properties of the page such as "@odata.deltaLink".</summary>
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class ChatMembersCollectionPage : CollectionPage<ConversationMember>
    {
    }

    // Request builders

    public abstract class BaseRequestBuilder
    {
        protected BaseRequestBuilder(string requestUrl, GraphServiceClient client)
        {
            RequestUrl = requestUrl;
            Client = client;
        }

        protected string RequestUrl { get; }

        internal GraphServiceClient Client { get; }

        protected string AppendSegmentToRequestUrl(string segment)
        {
            return RequestUrl + "/" + segment;
        }
    }

    public class EntityRequestBuilder<T> : BaseRequestBuilder
    {
        internal EntityRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public EntityRequest<T> Request(params Option[] options)
        {
            return new EntityRequest<T>(RequestUrl, Client, options);
        }
    }

    public class CollectionRequestBuilder<T> : BaseRequestBuilder
    {
        internal CollectionRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public CollectionRequest<T> Request(params Option[] options)
        {
            return new CollectionRequest<T>(RequestUrl, Client, options);
        }
    }

    /// <summary>A collection whose objects are reached by their id.</summary>
    public class CollectionRequestBuilder<T, TItemRequestBuilder> : CollectionRequestBuilder<T>
    {
        private readonly Func<string, TItemRequestBuilder> itemRequestBuilder;

        internal CollectionRequestBuilder(string requestUrl, GraphServiceClient client, Func<string, TItemRequestBuilder> itemRequestBuilder)
            : base(requestUrl, client)
        {
            this.itemRequestBuilder = itemRequestBuilder;
        }

        /// <summary>
        /// This stub escapes the id and turns a null id into an empty segment. The library's
        /// collection indexers append the id to the URL as given.
        /// </summary>
        public TItemRequestBuilder this[string id] => itemRequestBuilder(AppendSegmentToRequestUrl(Uri.EscapeDataString(id ?? string.Empty)));
    }

    /// <summary>A collection that also reports its changes since a delta token.</summary>
    public class DeltaCollectionRequestBuilder<T, TItemRequestBuilder> : CollectionRequestBuilder<T, TItemRequestBuilder>
    {
        internal DeltaCollectionRequestBuilder(string requestUrl, GraphServiceClient client, Func<string, TItemRequestBuilder> itemRequestBuilder)
            : base(requestUrl, client, itemRequestBuilder)
        {
        }

        public CollectionRequestBuilder<T> Delta()
        {
            return new CollectionRequestBuilder<T>(AppendSegmentToRequestUrl("delta"), Client);
        }
    }

    public class UserRequestBuilder : EntityRequestBuilder<User>
    {
        internal UserRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public CollectionRequestBuilder<OnlineMeeting, OnlineMeetingRequestBuilder> OnlineMeetings =>
            new CollectionRequestBuilder<OnlineMeeting, OnlineMeetingRequestBuilder>(AppendSegmentToRequestUrl("onlineMeetings"), Client, url => new OnlineMeetingRequestBuilder(url, Client));

        public CollectionRequestBuilder<Chat, ChatRequestBuilder> Chats =>
            new CollectionRequestBuilder<Chat, ChatRequestBuilder>(AppendSegmentToRequestUrl("chats"), Client, url => new ChatRequestBuilder(url, Client));

        public CollectionRequestBuilder<DirectoryObject> MemberOf =>
            new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("memberOf"), Client);
    }

    public class GroupRequestBuilder : EntityRequestBuilder<Group>
    {
        internal GroupRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public CollectionRequestBuilder<DirectoryObject> Members =>
            new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("members"), Client);
    }

    public class ApplicationRequestBuilder : EntityRequestBuilder<Application>
    {
        internal ApplicationRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public CollectionRequestBuilder<DirectoryObject> Owners =>
            new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("owners"), Client);
    }

    public class ChatRequestBuilder : EntityRequestBuilder<Chat>
    {
        internal ChatRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public CollectionRequestBuilder<ConversationMember, EntityRequestBuilder<ConversationMember>> Members =>
            new CollectionRequestBuilder<ConversationMember, EntityRequestBuilder<ConversationMember>>(AppendSegmentToRequestUrl("members"), Client, url => new EntityRequestBuilder<ConversationMember>(url, Client));
    }

    public class OnlineMeetingRequestBuilder : EntityRequestBuilder<OnlineMeeting>
    {
        internal OnlineMeetingRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public CollectionRequestBuilder<MeetingAttendanceReport, MeetingAttendanceReportRequestBuilder> AttendanceReports =>
            new CollectionRequestBuilder<MeetingAttendanceReport, MeetingAttendanceReportRequestBuilder>(AppendSegmentToRequestUrl("attendanceReports"), Client, url => new MeetingAttendanceReportRequestBuilder(url, Client));
    }

    public class MeetingAttendanceReportRequestBuilder : EntityRequestBuilder<MeetingAttendanceReport>
    {
        internal MeetingAttendanceReportRequestBuilder(string requestUrl, GraphServiceClient client)
            : base(requestUrl, client)
        {
        }

        public CollectionRequestBuilder<AttendanceRecord> AttendanceRecords =>
            new CollectionRequestBuilder<AttendanceRecord>(AppendSegmentToRequestUrl("attendanceRecords"), Client);
    }
}
