/*
 * Runs TFSecurityProvider.AuthenticateRequest against requests built by the Web helper. Each test
 * first sets SecurityConfigManager.Configuration through Web.Configure and makes
 * HttpContext.Current a request carrying a token. It then checks either the principal left on
 * Thread.CurrentPrincipal or the exception type and message thrown. The tests cover the four token
 * locations, exclusive and prohibited locations, URL filters, the URL rule for mock providers,
 * Thomlet verification, and the permissive and default providers. ThomletPrincipal and
 * ThomletAuthorizationProvider, declared at the end, supply a principal with one fixed role and
 * one entitled Thomlet for the Thomlet test.
 */
using System.Configuration;
using System.Security;
using System.Threading;
using System.Web;
using Minerex.Financial.Dsws.Security;
using Minerex.Financial.Framework.Security;
using Minerex.Financial.Framework.Security.Configuration;
using Xunit;

namespace Minerex.Financial.Framework.Security.Tests
{
    /// <summary>
    /// TFSecurityProvider.AuthenticateRequest: from the request's token to the current principal.
    /// </summary>
    public class AuthenticationTests
    {
        [Theory]
        [InlineData(LocationType.QueryString)]
        [InlineData(LocationType.Cookie)]
        [InlineData(LocationType.PostData)]
        [InlineData(LocationType.SoapHeader)]
        public void TokenInALocationBecomesThePrincipalOfItsProvider(LocationType type)
        {
            // The configured DSWS providers would refuse the token: the location's own provider wins.
            SecurityConfig config = Web.Configure(Web.Location(type));
            config.AuthenticationProvider = TFSecurityProvider.DefaultAuthenticationProvider;
            config.AuthorizationProvider = TFSecurityProvider.DefaultAuthorizationProvider;
            // A cookie is made before its request is current: System.Web reads its settings then.
            HttpCookie[] cookies = type == LocationType.Cookie ? new[] { new HttpCookie("TF_TK", "ALICE-TOKEN") } : new HttpCookie[0];
            // Only a form post needs Web.Post, because the plain HttpRequest constructor gives no
            // body. Every other type is a GET to Default.ashx, and only QueryString puts the token
            // in its query.
            HttpContext context = type == LocationType.PostData ? Web.Post("TF_TK=ALICE-TOKEN")
                : Web.Request(type == LocationType.QueryString ? "TF_TK=ALICE-TOKEN" : string.Empty, cookies);
            // The provider is made after HttpContext.Current is set. For SoapHeader the token goes
            // into the provider's own SoapHeaders collection, since the request carries it nowhere
            // else.
            TFSecurityProvider provider = new TFSecurityProvider();
            if (type == LocationType.SoapHeader)
            {
                provider.SoapHeaders["TF_TK"] = "ALICE-TOKEN";
            }

            // The test expects this call to put one principal on both Thread.CurrentPrincipal and
            // HttpContext.User.
            provider.AuthenticateRequest();

            ITFPrincipal principal = Assert.IsAssignableFrom<ITFPrincipal>(Thread.CurrentPrincipal);
            Assert.Same(principal, context.User);
            // ALICE-TOKEN is alice's token in the XML users file; her roles there are Trader and
            // Viewer, not Admin.
            Assert.Equal("alice", principal.Identity.Name);
            Assert.Equal("Alice Archer", principal.Identity.DisplayName);
            Assert.True(principal.IsInRole("Trader"));
            Assert.False(principal.IsInRole("Admin"));
        }

        [Fact]
        public void ExclusiveLocationRefusesATokenInASecondLocation()
        {
            // The query string holds alice's token and the cookie holds bob's. Because the
            // query-string location is exclusive, a token found in the second location is expected
            // to cause a SecurityException that mentions "exclusive".
            TokenLocation exclusive = Web.Location(LocationType.QueryString);
            exclusive.Exclusive = true;
            Web.Configure(exclusive, Web.Location(LocationType.Cookie));
            Web.Request("TF_TK=ALICE-TOKEN", new HttpCookie("TF_TK", "BOB-TOKEN"));

            Assert.Contains("exclusive", Assert.Throws<SecurityException>(() => Web.Authenticate()).Message);
        }

        [Fact]
        public void ProhibitedLocationPresentRefusesTheToken()
        {
            TokenLocation location = Web.Location(LocationType.Cookie);
            // The prohibited location is the query-string key "legacy". The query "legacy=1" is
            // enough to cause refusal even though the cookie holds a valid token.
            location.ProhibitedTokenLocations = new TokenLocation[] { new TokenLocation("legacy", LocationType.QueryString) };
            Web.Configure(location);
            Web.Request("legacy=1", new HttpCookie("TF_TK", "ALICE-TOKEN"));

            Assert.Contains("prohibited", Assert.Throws<SecurityException>(() => Web.Authenticate()).Message);
        }

        /// <summary>
        /// In the first case the only-allow pattern matches /Other.ashx but not the requested
        /// /Default.ashx. In the second case there is no only-allow pattern, and the block pattern
        /// "Default" matches the requested URL.
        /// </summary>
        [Theory]
        [InlineData("/Other\\.ashx", null)]
        [InlineData(null, "Default")]
        public void LocationRefusesAUrlItDoesNotAllow(string onlyAllow, string block)
        {
            TokenLocation location = Web.Location(LocationType.QueryString);
            location.OnlyAllowUrlsThatMatch = onlyAllow;
            location.BlockUrlsThatMatch = block;
            Web.Configure(location);
            Web.Request("TF_TK=ALICE-TOKEN");

            Assert.Contains("prohibits the use of the requested URL", Assert.Throws<SecurityException>(() => Web.Authenticate()).Message);
        }

        [Fact]
        public void MockProviderNeedsAUrlRestriction()
        {
            TokenLocation location = Web.Location(LocationType.QueryString);
            // Clearing the only-allow pattern leaves the XML provider, a mock provider, with no
            // URL restriction at all.
            location.OnlyAllowUrlsThatMatch = null;
            Web.Configure(location);
            Web.Request("TF_TK=ALICE-TOKEN");

            Assert.Contains("mock provider", Assert.Throws<ConfigurationErrorsException>(() => Web.Authenticate()).Message);
            // A request from this host may use it; one that a proxy on this host forwarded may not.
            Web.Local("TF_TK=ALICE-TOKEN", null);
            Assert.Equal("alice", Web.Authenticate().Identity.Name);
            Web.Local("TF_TK=ALICE-TOKEN", "127.0.0.1");
            Assert.Contains("mock provider", Assert.Throws<ConfigurationErrorsException>(() => Web.Authenticate()).Message);
        }

        [Fact]
        public void NoTokenFailsWhenConfiguredToThrow()
        {
            // ThrowOnFailedAuthentication turns a request with an empty query into a
            // TFSecurityException instead of a silent failure.
            Web.Configure(Web.Location(LocationType.QueryString)).ThrowOnFailedAuthentication = true;
            Web.Request(string.Empty);

            Assert.Equal("No security token found", Assert.Throws<TFSecurityException>(() => Web.Authenticate()).Message);
        }

        [Fact]
        public void ThomletUrlNeedsAVerifiedThomletThePrincipalIsEntitledTo()
        {
            TokenLocation location = Web.Location(LocationType.QueryString);
            location.AuthorizationProvider = typeof(ThomletAuthorizationProvider).AssemblyQualifiedName;
            // "Default" matches the requested URL, so this request must come with a verified
            // Thomlet ID, which the test places in context.Items.
            Web.Configure(location).VerifyThomletIdForUrls = "Default";
            HttpContext context = Web.Request("TF_TK=ALICE-TOKEN");

            // With no ID in Items, verification fails. With "7", the ThomletPrincipal refuses the
            // Thomlet. With "42", the request passes. The same context stays current throughout,
            // because Web.Authenticate reads HttpContext.Current.
            Assert.Equal("Could not verify Thomlet ID", Assert.Throws<SecurityException>(() => Web.Authenticate()).Message);
            context.Items["VerifiedThomletId"] = "7";
            Assert.Equal("Not entitled to Thomlet 7", Assert.Throws<SecurityException>(() => Web.Authenticate()).Message);
            context.Items["VerifiedThomletId"] = "42";
            Assert.Equal("alice", Web.Authenticate().Identity.Name);
        }

        [Fact]
        public void PermissiveProvidersGiveAPrincipalInEveryRole()
        {
            // The location is built directly rather than through Web.Location, so it has no
            // only-allow pattern. The block pattern is its only URL restriction, and the test
            // still expects authentication to succeed.
            TokenLocation location = new TokenLocation("TF_TK", LocationType.QueryString);
            location.AuthenticationProvider = "Minerex.Financial.Framework.Security.Mock.PermissiveAuthenticationProvider" + Web.Library;
            location.AuthorizationProvider = "Minerex.Financial.Framework.Security.Mock.PermissiveAuthorizationProvider" + Web.Library;
            location.BlockUrlsThatMatch = "/admin/";
            Web.Configure(location);
            Web.Request("TF_TK=anything");

            ITFPrincipal principal = Web.Authenticate();

            // The permissive provider keeps the token exactly as given, and its principal answers
            // true even for Admin, a role that no XML user has.
            Assert.Equal("anything", principal.Identity.Token);
            Assert.True(principal.IsInRole("Admin"));
        }

        [Fact]
        public void DefaultProvidersAuthenticateATokenTheDswsServiceIssued()
        {
            // Neither the location nor the config names a provider. The test expects the
            // framework's defaults to accept a token from DswsAuthenticationProvider.Login, whose
            // sessions live in a static dictionary shared by all instances.
            Web.Configure(new TokenLocation("TF_TK", LocationType.Cookie));
            string token = new DswsAuthenticationProvider().Login("carol", "secret").Token;
            Web.Request(string.Empty, new HttpCookie("TF_TK", token));

            ITFPrincipal principal = Web.Authenticate();

            Assert.Equal("carol", principal.Identity.Name);
            Assert.Equal(token, principal.Identity.Token);
        }
    }

    /// <summary>
    /// Roles and Thomlets as TFPrincipal's subclasses change them.
    /// </summary>
    public class ThomletPrincipal : TFPrincipal
    {
        /// <summary>
        /// Holds the last ID passed to IsEntitledToThomlet, so a test can see which Thomlet
        /// IsInRole asked about.
        /// </summary>
        public string AskedThomlet;

        public ThomletPrincipal(ITFIdentity identity)
            : base(identity)
        {
        }

        /// <summary>
        /// Every principal of this class has exactly one role, Trader, whatever its identity.
        /// </summary>
        protected override System.Collections.Specialized.StringCollection LoadRoles()
        {
            return new System.Collections.Specialized.StringCollection { "Trader" };
        }

        public override bool IsEntitledToThomlet(string thomletId)
        {
            AskedThomlet = thomletId;
            // "42" is the only Thomlet this principal is entitled to; any other ID, "7" included,
            // is refused.
            return thomletId == "42";
        }
    }

    /// <summary>
    /// Gives each identity a ThomletPrincipal. The Thomlet test names this class by its
    /// assembly-qualified type on a location.
    /// </summary>
    public class ThomletAuthorizationProvider : IAuthorizationProvider
    {
        public string ProviderName
        {
            get { return "Thomlet test provider"; }
        }

        public ITFPrincipal CreatePrincipal(ITFIdentity identity)
        {
            return new ThomletPrincipal(identity);
        }
    }
}
