/*
 * Exercises XmlAuthenticationProvider and XmlAuthorizationProvider against the XML users file, and
 * MockAuthenticationProvider, whose tokens are built from the user name. It also covers
 * AuthenticationProviderDecorator through TracingProvider, which wraps each identity from the XML
 * provider in a TracingIdentity.
 */
using System.Linq;
using System.Security;
using Minerex.Financial.Framework.Security;
using Minerex.Financial.Framework.Security.Mock;
using Xunit;

namespace Minerex.Financial.Framework.Security.Tests
{
    /// <summary>
    /// The providers that ship with the library, and a decorator over one.
    /// </summary>
    public class ProviderTests
    {
        [Fact]
        public void XmlUsersLogInAndComeBackByToken()
        {
            XmlAuthenticationProvider provider = new XmlAuthenticationProvider();

            // In the users file, alice has sub ID 1001, firm 42, token ALICE-TOKEN, an FCWeb SSO
            // record and the Theme preference "dark".
            ITFIdentity identity = provider.Login("alice", "alice-pw");

            Assert.Equal("alice", identity.Name);
            Assert.Equal("Alice Archer", identity.DisplayName);
            Assert.Equal("1001", identity.SubId);
            Assert.Equal("42", identity.FirmId);
            Assert.Equal("ALICE-TOKEN", identity.Token);
            Assert.Equal("alice.fc", identity.GetSsoCredentials("FCWeb").UserName);
            Assert.Equal("fc-secret", identity.GetSsoCredentials("FCWeb").Password);
            // A system with no SSO record gives null, not an exception.
            Assert.Null(identity.GetSsoCredentials("Nope"));
            Assert.Contains("SSO Record: {System = FCWeb, Username = alice.fc}", identity.ToString());
            Assert.Equal("dark", identity.PreferenceProvider.GetPreference("Theme"));
            Assert.Equal("bob", provider.CreateIdentity("BOB-TOKEN").Name);
            Assert.True(provider.Validate("BOB-TOKEN"));
            // The roles come back in the order the file lists them: Trader, then Viewer.
            Assert.Equal(new[] { "Trader", "Viewer" }, new XmlAuthorizationProvider().CreatePrincipal(identity).Roles.Cast<string>());
        }

        [Fact]
        public void XmlUsersRefuseAWrongPasswordOrAnUnknownToken()
        {
            XmlAuthenticationProvider provider = new XmlAuthenticationProvider();

            // A wrong password or an unknown token throws from Login and CreateIdentity, while
            // Validate answers false for an unknown token instead of throwing.
            Assert.Throws<SecurityException>(() => provider.Login("alice", "bob-pw"));
            Assert.Throws<SecurityException>(() => provider.CreateIdentity("NO-SUCH-TOKEN"));
            Assert.False(provider.Validate("NO-SUCH-TOKEN"));
        }

        [Fact]
        public void MockTokensCarryTheUserName()
        {
            MockAuthenticationProvider provider = new MockAuthenticationProvider();

            // The token is "TOKEN-" + name + "-TOKEN". Without the closing "-TOKEN",
            // CreateIdentity gives an empty name rather than throwing, and Validate answers false.
            Assert.Equal("TOKEN-bob-TOKEN", provider.Login("bob", null).Token);
            Assert.Equal("bob", provider.CreateIdentity("TOKEN-bob-TOKEN").Name);
            Assert.True(provider.Validate("TOKEN-bob-TOKEN"));
            Assert.Equal(string.Empty, provider.CreateIdentity("TOKEN-bob").Name);
            Assert.False(provider.Validate("TOKEN-bob"));
        }

        [Fact]
        public void DecoratorWrapsTheBaseProvidersIdentity()
        {
            // The decorator provider is expected to resolve the token with the XML provider, wrap
            // the result in the identity from its override, and attach the original identity as
            // Source.
            ITFIdentity identity = new TracingProvider().CreateIdentity("BOB-TOKEN");

            TracingIdentity decorator = Assert.IsType<TracingIdentity>(identity);
            Assert.IsType<TFIdentity>(decorator.Source);
            Assert.Equal("bob", decorator.Source.Name);
            // Name read through the decorator is expected to equal the source's name.
            Assert.Equal("bob", decorator.Name);
        }

        /// <summary>
        /// Adds nothing of its own; its type alone shows that the decorator's override was used.
        /// </summary>
        internal class TracingIdentity : TFIdentityDecorator
        {
        }

        internal class TracingProvider : AuthenticationProviderDecorator<XmlAuthenticationProvider>
        {
            public override string ProviderName
            {
                get { return "Tracing"; }
            }

            protected override TFIdentityDecorator CreateIdentity(ITFIdentity source)
            {
                // Returns an empty decorator; the test expects the base class, not this override,
                // to set its Source.
                return new TracingIdentity();
            }
        }
    }
}
