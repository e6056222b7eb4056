/*
 * Reuses one Graph client per tenant and client id, shared by every instance through a static
 * dictionary, until its token is within five minutes of expiry; then it asks the wrapped factory
 * for a new client and stores that one. LastAuthenticationResult gives the token behind the client
 * of this instance's latest call, cached or fresh. Settings pass straight through to the inner
 * factory, so the cache key follows its settings.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Configuration;

namespace Veldabex.BizObjects.MsTeams
{
    /// <summary>
    /// Hands out the client of another factory again (for the same tenant and application) until its access token is about to expire,
    /// so that not every Graph call signs in anew.
    /// </summary>
    [ComVisible(true)]
    public class CachedGraphServiceClientFactory : IGraphServiceClientFactory
    {
        /// <summary>A client is renewed when its token expires within this time.</summary>
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(5);

        /// <summary>
        /// When concurrent callers miss at once, each builds a client and the last one stored is
        /// the one kept.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CachedClient> Cache = new ConcurrentDictionary<string, CachedClient>();
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CachedGraphServiceClientFactory));

        private readonly IGraphServiceClientFactory innerFactory;
        /// <summary>
        /// Per instance, unlike the cache.
        /// </summary>
        private AuthenticationResult lastAuthenticationResult;

        public CachedGraphServiceClientFactory(IGraphServiceClientFactory innerFactory)
        {
            if (innerFactory == null)
            {
                throw new ArgumentNullException(nameof(innerFactory));
            }
            this.innerFactory = innerFactory;
        }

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
                return innerFactory.Settings;
            }
        }

        public GraphServiceClient GetGraphServiceClient()
        {
            // E.g. tenant "t1" and client "c1" give "t1|c1"; a null id concatenates as empty text.
            var key = Settings.TenantId() + "|" + Settings.ClientId();

            CachedClient cached;
            // E.g. a token expiring at 10:04 UTC, checked at 10:00: 10:04 is not after 10:05, so a
            // new client is fetched.
            if (Cache.TryGetValue(key, out cached) && cached.AuthenticationResult.ExpiresOn > DateTimeOffset.UtcNow.Add(ExpiryMargin))
            {
                lastAuthenticationResult = cached.AuthenticationResult;
                return cached.Client;
            }

            var client = innerFactory.GetGraphServiceClient();
            // Read right after the inner call so it describes the client just returned.
            lastAuthenticationResult = innerFactory.LastAuthenticationResult;
            // A client without an authentication result is returned but not cached, since its
            // expiry is unknown.
            if (!ReferenceEquals(client, null) && lastAuthenticationResult != null)
            {
                Log.DebugFormat("Caching the Graph client of {0} until {1}", key, lastAuthenticationResult.ExpiresOn);
                Cache[key] = new CachedClient(client, lastAuthenticationResult);
            }
            return client;
        }

        private sealed class CachedClient
        {
            public CachedClient(GraphServiceClient client, AuthenticationResult authenticationResult)
            {
                Client = client;
                AuthenticationResult = authenticationResult;
            }

            public GraphServiceClient Client { get; }

            public AuthenticationResult AuthenticationResult { get; }
        }
    }
}
