using Microsoft.Identity.Client;
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Configuration;

namespace Veldabex.BizObjects.MsTeams
{
    /// <summary>
    /// Signs in to Azure AD as the application of the MS Teams settings (client credentials) and returns the access token for Microsoft Graph.
    /// The token is kept by the client application and reused until it is about to expire.
    /// </summary>
    [ComVisible(true)]
    public class AuthenticationResultFactory
    {
        private static readonly string[] GraphScopes = { "https://graph.microsoft.com/.default" };
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AuthenticationResultFactory));

        private readonly MSTeamsSettings settings;
        private IConfidentialClientApplication clientApplication;

        public AuthenticationResultFactory(MSTeamsSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            this.settings = settings;
        }

        /// <summary>
        /// The access token of the application for Microsoft Graph.
        /// </summary>
        /// <exception cref="InvalidOperationException">The tenant, client id or client secret is not set.</exception>
        /// <exception cref="MsalException">Azure AD refused the sign-in.</exception>
        public AuthenticationResult GetAuthenticationResult()
        {
            return GetClientApplication()
                .AcquireTokenForClient(GraphScopes)
                .ExecuteAsync()
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
        }

        private IConfidentialClientApplication GetClientApplication()
        {
            if (clientApplication == null)
            {
                var tenantId = settings.TenantId();
                var clientId = settings.ClientId();
                var clientSecret = settings.ClientSecret();
                if (tenantId == null || clientId == null || clientSecret == null)
                {
                    throw new InvalidOperationException("The MS Teams settings TenantId, ClientId and ClientSecret must be set.");
                }

                Log.DebugFormat("Creating the Azure AD client application {0} of tenant {1}", clientId, tenantId);
                var builder = ConfidentialClientApplicationBuilder
                    .Create(clientId)
                    .WithClientSecret(clientSecret);
                var authorityHost = settings.AuthorityHost();
                if (authorityHost == null)
                {
                    builder = builder.WithTenantId(tenantId);
                }
                else
                {
                    // another sign-in than Azure AD's: its own token endpoint, no instance discovery at Azure AD
                    Log.DebugFormat("Signing in at {0}", authorityHost);
                    builder = builder
                        .WithAuthority(new Uri(new Uri(authorityHost.TrimEnd('/') + "/"), tenantId).ToString(), false)
                        .WithInstanceDiscovery(false);
                }
                clientApplication = builder.Build();
            }
            return clientApplication;
        }
    }
}
