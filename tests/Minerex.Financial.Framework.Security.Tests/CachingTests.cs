/*
 * Checks principals that are cached in session state between requests, and the caching providers
 * beneath them. AuthenticateInSession builds a request carrying the token, attaches the given
 * session and authenticates. Repeated calls with one session therefore act as successive requests
 * from one user. ConfigureSessionCache turns on the config-level cache with
 * SessionStateCachingProvider. Tests read cache entries directly under PrincipalKey followed by
 * the token.
 */
using System;
using System.Threading;
using System.Web.SessionState;
using Minerex.Financial.Framework.Security;
using Minerex.Financial.Framework.Security.Caching;
using Minerex.Financial.Framework.Security.Configuration;
using Minerex.Financial.Framework.Security.Mock;
using Xunit;

namespace Minerex.Financial.Framework.Security.Tests
{
    /// <summary>
    /// Principals cached between requests, and the cache providers beneath them.
    /// </summary>
    public class CachingTests
    {
        /// <summary>
        /// A cached principal's key is this prefix followed by its token, for example PrincipalKey
        /// + "ALICE-TOKEN".
        /// </summary>
        private const string PrincipalKey = "Minerex.Financial.Framework.Security.Principal";

        /// <summary>
        /// The session is attached after Web.Request, because that call replaces
        /// HttpContext.Current and with it any session attached before.
        /// </summary>
        private static ITFPrincipal AuthenticateInSession(HttpSessionStateContainer session, string token)
        {
            Web.Request("TF_TK=" + token);
            Web.UseSession(session);
            return Web.Authenticate();
        }

        private static CacheInfo ConfigureSessionCache()
        {
            // Web.Configure leaves the session cache disabled, so this turns it back on for the
            // caching tests.
            CacheInfo cache = Web.Configure(Web.Location(LocationType.QueryString)).SessionCacheInfo;
            cache.Enabled = true;
            cache.ProviderName = Web.SessionStateCache;
            return cache;
        }

        [Fact]
        public void SameTokenGetsTheCachedPrincipalUntilItsUserComesWithANewToken()
        {
            ConfigureSessionCache();
            HttpSessionStateContainer session = Web.NewSession();

            ITFPrincipal first = AuthenticateInSession(session, "ALICE-TOKEN");
            // Within one session, the same token is expected to return the identical cached
            // instance rather than a new principal.
            Assert.Same(first, AuthenticateInSession(session, "ALICE-TOKEN"));

            // ALICE-TABLET-TOKEN belongs to the same user, with the same SubId. The test expects
            // the entry under the old token to be dropped and the new principal to be stored under
            // the new token.
            ITFPrincipal second = AuthenticateInSession(session, "ALICE-TABLET-TOKEN");
            Assert.Equal(first.Identity.SubId, second.Identity.SubId);
            Assert.Null(new SessionStateCachingProvider().GetItem(PrincipalKey + "ALICE-TOKEN"));
            Assert.Same(second, new SessionStateCachingProvider().GetItem(PrincipalKey + "ALICE-TABLET-TOKEN"));
        }

        [Fact]
        public void CachedPrincipalGetsANewPreferenceProviderWhenPreferencesAreNotCached()
        {
            // With CachePreferences off, the test expects the cached principal to get a new
            // MockPreferenceProvider bound to its own identity. The first request's provider,
            // however, still reads "dark" from the users file. The location is changed after
            // Web.Configure, which works because the configuration object stays live.
            ConfigureSessionCache().CachePreferences = false;
            SecurityConfigManager.Configuration.TokenLocations[0].PreferenceProvider = typeof(MockPreferenceProvider).AssemblyQualifiedName;
            HttpSessionStateContainer session = Web.NewSession();

            IPreferenceProvider fromFile = AuthenticateInSession(session, "ALICE-TOKEN").Identity.PreferenceProvider;
            ITFPrincipal cached = AuthenticateInSession(session, "ALICE-TOKEN");

            Assert.Equal("dark", fromFile.GetPreference("Theme"));
            MockPreferenceProvider created = Assert.IsType<MockPreferenceProvider>(cached.Identity.PreferenceProvider);
            Assert.NotSame(fromFile, created);
            Assert.Same(cached.Identity, created.Identity);
            Assert.Null(created.GetPreference("Theme"));
        }

        [Fact]
        public void CacheDecoratorPrefixesKeysAndGivesItsDefaultExpiration()
        {
            Web.Request(string.Empty);
            Web.UseSession(Web.NewSession());
            SessionStateCachingProvider session = new SessionStateCachingProvider();

            // Each decorator prefixes its keys and uses its own default expiry. The first expires
            // in an hour; the second is already past, so "user2:theme" is expected to be
            // unreadable, and nothing is ever stored under the bare key.
            new CacheDecorator(session, "user1:", DateTime.Now.AddHours(1)).SetItem("theme", "dark");
            new CacheDecorator(session, "user2:", DateTime.Now.AddHours(-1)).SetItem("theme", "light");

            Assert.Equal("dark", session.GetItem("user1:theme"));
            Assert.Null(session.GetItem("theme"));
            Assert.Null(session.GetItem("user2:theme"));
        }

        [Fact]
        public void SessionStateCacheDropsExpiredItemsAndItemsSetToNull()
        {
            Web.Request(string.Empty);
            HttpSessionStateContainer session = Web.NewSession();
            Web.UseSession(session);
            SessionStateCachingProvider cache = new SessionStateCachingProvider();
            // "short" expires after one second, and the 1100 ms sleep passes that. Setting "long"
            // to null removes it. A session Count of 0 shows that both items are actually removed
            // from the session, not merely hidden.
            cache.SetItem("short", "value", DateTime.Now.AddSeconds(1));
            cache.SetItem("long", "value");
            Assert.Equal("value", cache.GetItem("short"));

            Thread.Sleep(1100);
            cache.SetItem("long", null);

            Assert.Null(cache.GetItem("short"));
            Assert.Equal(0, session.Count);
        }
    }
}
