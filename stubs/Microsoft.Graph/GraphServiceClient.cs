// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph 4.x needs Microsoft.Graph.Core 2.x, which no registry here serves).
// Written from its callers in Veldabex: the client, its request builders, requests, collection pages and options.
// The Microsoft Graph service can't be reached from here: nothing goes over the network, and every request
// (and HttpProvider.SendAsync) fails with a ServiceException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// The entry point of the request builders (https://graph.microsoft.com/v1.0).
    /// </summary>
    public class GraphServiceClient
    {
        private const string BaseUrl = "https://graph.microsoft.com/v1.0";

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
            new DeltaCollectionRequestBuilder<User, UserRequestBuilder>(BaseUrl + "/users", url => new UserRequestBuilder(url));

        public DeltaCollectionRequestBuilder<Group, GroupRequestBuilder> Groups =>
            new DeltaCollectionRequestBuilder<Group, GroupRequestBuilder>(BaseUrl + "/groups", url => new GroupRequestBuilder(url));

        public CollectionRequestBuilder<Chat, ChatRequestBuilder> Chats =>
            new CollectionRequestBuilder<Chat, ChatRequestBuilder>(BaseUrl + "/chats", url => new ChatRequestBuilder(url));

        public CollectionRequestBuilder<Application, ApplicationRequestBuilder> Applications =>
            new CollectionRequestBuilder<Application, ApplicationRequestBuilder>(BaseUrl + "/applications", url => new ApplicationRequestBuilder(url));
    }

    /// <summary>
    /// Sends the HTTP requests to Microsoft Graph; here there is no connection to it, so every request fails.
    /// </summary>
    public class HttpProvider
    {
        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            return Task.FromException<HttpResponseMessage>(ServiceException.NotAvailable(request.Method.Method, request.RequestUri?.ToString()));
        }
    }

    /// <summary>
    /// A failed call of Microsoft Graph. Like the service's error texts, the message has the form "Message: ... ."
    /// (Veldabex shows the text between "Message:" and the next full stop).
    /// </summary>
    public class ServiceException : Exception
    {
        private const string NotAvailableText = "The Microsoft Graph service is not available here.";

        public ServiceException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }

        internal static ServiceException NotAvailable(string method, string requestUrl)
        {
            return new ServiceException($"Message: {NotAvailableText} Request: {method} {requestUrl}");
        }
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

        protected BaseRequest(string requestUrl, IEnumerable<Option> options)
        {
            RequestUrl = requestUrl;
            this.options = options == null ? new List<Option>() : options.Where(o => o != null).ToList();
        }

        /// <summary>The URL of the request, without its query.</summary>
        public string RequestUrl { get; }

        protected void AddQueryOption(string name, string value)
        {
            options.Add(new QueryOption(name, value));
        }

        protected Task<TResult> Fail<TResult>(string method)
        {
            var query = string.Join("&", options.OfType<QueryOption>().Select(o => o.Name + "=" + Uri.EscapeDataString(o.Value ?? string.Empty)));
            var url = query.Length == 0 ? RequestUrl : RequestUrl + "?" + query;
            return Task.FromException<TResult>(ServiceException.NotAvailable(method, url));
        }
    }

    /// <summary>A request for one object.</summary>
    public class EntityRequest<T> : BaseRequest
    {
        internal EntityRequest(string requestUrl, IEnumerable<Option> options)
            : base(requestUrl, options)
        {
        }

        public Task<T> GetAsync()
        {
            return Fail<T>("GET");
        }

        public Task<T> UpdateAsync(T entity)
        {
            return Fail<T>("PATCH");
        }

        public Task DeleteAsync()
        {
            return Fail<object>("DELETE");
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
        internal CollectionRequest(string requestUrl, IEnumerable<Option> options)
            : base(requestUrl, options)
        {
        }

        public Task<CollectionPage<T>> GetAsync()
        {
            return Fail<CollectionPage<T>>("GET");
        }

        public Task<T> AddAsync(T item)
        {
            return Fail<T>("POST");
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
        protected BaseRequestBuilder(string requestUrl)
        {
            RequestUrl = requestUrl;
        }

        protected string RequestUrl { get; }

        protected string AppendSegmentToRequestUrl(string segment)
        {
            return RequestUrl + "/" + segment;
        }
    }

    public class EntityRequestBuilder<T> : BaseRequestBuilder
    {
        internal EntityRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public EntityRequest<T> Request(params Option[] options)
        {
            return new EntityRequest<T>(RequestUrl, options);
        }
    }

    public class CollectionRequestBuilder<T> : BaseRequestBuilder
    {
        internal CollectionRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public CollectionRequest<T> Request(params Option[] options)
        {
            return new CollectionRequest<T>(RequestUrl, options);
        }
    }

    /// <summary>A collection whose objects are reached by their id.</summary>
    public class CollectionRequestBuilder<T, TItemRequestBuilder> : CollectionRequestBuilder<T>
    {
        private readonly Func<string, TItemRequestBuilder> itemRequestBuilder;

        internal CollectionRequestBuilder(string requestUrl, Func<string, TItemRequestBuilder> itemRequestBuilder)
            : base(requestUrl)
        {
            this.itemRequestBuilder = itemRequestBuilder;
        }

        public TItemRequestBuilder this[string id] => itemRequestBuilder(AppendSegmentToRequestUrl(id));
    }

    /// <summary>A collection that also reports its changes since a delta token.</summary>
    public class DeltaCollectionRequestBuilder<T, TItemRequestBuilder> : CollectionRequestBuilder<T, TItemRequestBuilder>
    {
        internal DeltaCollectionRequestBuilder(string requestUrl, Func<string, TItemRequestBuilder> itemRequestBuilder)
            : base(requestUrl, itemRequestBuilder)
        {
        }

        public CollectionRequestBuilder<T> Delta()
        {
            return new CollectionRequestBuilder<T>(AppendSegmentToRequestUrl("delta"));
        }
    }

    public class UserRequestBuilder : EntityRequestBuilder<User>
    {
        internal UserRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public CollectionRequestBuilder<OnlineMeeting, OnlineMeetingRequestBuilder> OnlineMeetings =>
            new CollectionRequestBuilder<OnlineMeeting, OnlineMeetingRequestBuilder>(AppendSegmentToRequestUrl("onlineMeetings"), url => new OnlineMeetingRequestBuilder(url));

        public CollectionRequestBuilder<Chat, ChatRequestBuilder> Chats =>
            new CollectionRequestBuilder<Chat, ChatRequestBuilder>(AppendSegmentToRequestUrl("chats"), url => new ChatRequestBuilder(url));

        public CollectionRequestBuilder<DirectoryObject> MemberOf =>
            new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("memberOf"));
    }

    public class GroupRequestBuilder : EntityRequestBuilder<Group>
    {
        internal GroupRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public CollectionRequestBuilder<DirectoryObject> Members =>
            new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("members"));
    }

    public class ApplicationRequestBuilder : EntityRequestBuilder<Application>
    {
        internal ApplicationRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public CollectionRequestBuilder<DirectoryObject> Owners =>
            new CollectionRequestBuilder<DirectoryObject>(AppendSegmentToRequestUrl("owners"));
    }

    public class ChatRequestBuilder : EntityRequestBuilder<Chat>
    {
        internal ChatRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public CollectionRequestBuilder<ConversationMember, EntityRequestBuilder<ConversationMember>> Members =>
            new CollectionRequestBuilder<ConversationMember, EntityRequestBuilder<ConversationMember>>(AppendSegmentToRequestUrl("members"), url => new EntityRequestBuilder<ConversationMember>(url));
    }

    public class OnlineMeetingRequestBuilder : EntityRequestBuilder<OnlineMeeting>
    {
        internal OnlineMeetingRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public CollectionRequestBuilder<MeetingAttendanceReport, MeetingAttendanceReportRequestBuilder> AttendanceReports =>
            new CollectionRequestBuilder<MeetingAttendanceReport, MeetingAttendanceReportRequestBuilder>(AppendSegmentToRequestUrl("attendanceReports"), url => new MeetingAttendanceReportRequestBuilder(url));
    }

    public class MeetingAttendanceReportRequestBuilder : EntityRequestBuilder<MeetingAttendanceReport>
    {
        internal MeetingAttendanceReportRequestBuilder(string requestUrl)
            : base(requestUrl)
        {
        }

        public CollectionRequestBuilder<AttendanceRecord> AttendanceRecords =>
            new CollectionRequestBuilder<AttendanceRecord>(AppendSegmentToRequestUrl("attendanceRecords"));
    }
}
