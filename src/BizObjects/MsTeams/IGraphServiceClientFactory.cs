using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Veldabex.BizObjects.Configuration;

namespace Veldabex.BizObjects.MsTeams
{
    [ComVisible(true)]
    public interface IGraphServiceClientFactory
    {
        /// <summary>
        /// Creates a client. The result of the authentication will be stored in the LastAuthenticationResult.
        /// </summary>
        GraphServiceClient GetGraphServiceClient();

        /// <summary>
        /// Read this after GetGraphServiceClient, which stores its authentication result here.
        /// </summary>
        AuthenticationResult LastAuthenticationResult { get; }

        MSTeamsSettings Settings { get; }
    }
}
