/*
 * Builds a Microsoft Graph client whose requests carry a bearer token from an
 * AuthenticationResultFactory created from the given MSTeamsSettings. Each GetGraphServiceClient
 * call first fetches a new authentication result and stores it in a field. It then wraps that
 * field in a request handler that reads the token when each request is sent. The stored result is
 * exposed through LastAuthenticationResult. A failure in either step is logged and rethrown
 * unchanged.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Configuration;

namespace Veldabex.BizObjects.MsTeams
{
    [ComVisible(true)]
    public class GraphServiceClientFactory : IGraphServiceClientFactory
    {
        //Fields
        private readonly MSTeamsSettings settings;
        private readonly AuthenticationResultFactory authResultFactory;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GraphServiceClientFactory));
        /// <summary>
        /// Replaced on every GetGraphServiceClient call. Clients already handed out read this field
        /// when they send, so they use the newest token, not the one current when they were built.
        /// </summary>
        private AuthenticationResult lastAuthenticationResult;

        //Constructors
        public GraphServiceClientFactory(MSTeamsSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            this.settings = settings;
            this.authResultFactory = new AuthenticationResultFactory(settings);
        }

        //Properties
        public AuthenticationResult LastAuthenticationResult
        {
            get
            {
                return lastAuthenticationResult;
            }
        }

        public MSTeamsSettings Settings
        {
            get
            {
                return settings;
            }
        }

         //Methods
         public GraphServiceClient GetGraphServiceClient()
        {
            try
            {
                // Fetched before the client is built, so a failing token request leaves no client
                // behind. The bare throw keeps the original stack trace.
                this.lastAuthenticationResult = authResultFactory.GetAuthenticationResult();
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to retrieve authentication result", ex);
                throw;
            }

            GraphServiceClient graphServiceClient = null;
            try
            {
                graphServiceClient = new GraphServiceClient(new DelegateAuthenticationProvider(async (requestMessage) =>
                {
                    // The lambda reads the field at send time. It does not capture the token
                    // value.
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", lastAuthenticationResult.AccessToken);
                }), null);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to retrieve GraphServiceClient", ex);
                throw;
            }

            return graphServiceClient;
        }
    }
}
