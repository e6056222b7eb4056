// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph 4.x needs Microsoft.Graph.Core 2.x, which no registry here serves).
// Written from its callers in Veldabex; the Microsoft Graph service can't be reached from here.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    /// <summary>
    /// Adds the credentials (e.g. the bearer token) to a request for Microsoft Graph.
    /// </summary>
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    /// <summary>
    /// An authentication provider that leaves the work to a delegate.
    /// </summary>
    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate;

        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate)
        {
            this.authenticateRequestAsyncDelegate = authenticateRequestAsyncDelegate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            return authenticateRequestAsyncDelegate == null
                ? Task.CompletedTask
                : authenticateRequestAsyncDelegate(request);
        }
    }
}
