/*
 * Feeds XML sections to SecuritySectionHandler.Create and checks the SecurityConfig it builds,
 * including the schema error for an unknown element. It also checks how ProviderHelper creates
 * providers from assembly-qualified type names and which exceptions it throws when it can't. A
 * final test shows that merely constructing a TFSecurityException writes an error to Trace.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Minerex.Financial.Framework.Security;
using Minerex.Financial.Framework.Security.Configuration;
using Minerex.Financial.Framework.Security.Mock;
using Xunit;

namespace Minerex.Financial.Framework.Security.Tests
{
    /// <summary>
    /// The configuration section, and the providers it names by type.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// ProviderHelper is expected to give this same message both for a type that can't be
        /// loaded and for a type that isn't an authentication provider.
        /// </summary>
        private const string ProviderMessage = "An Error was encountered while trying to create or load the Authentication Provider. Please check the <Minerex.Financial.Framework.Security> section in the web.config file.";

        /// <summary>
        /// Wraps the body in a root element named after the section and calls the handler with a
        /// null parent and a null context.
        /// </summary>
        private static object CreateSection(string body)
        {
            XmlDocument section = new XmlDocument();
            section.LoadXml("<Minerex.Financial.Framework.Security>" + body + "</Minerex.Financial.Framework.Security>");
            return new SecuritySectionHandler().Create(null, null, section.DocumentElement);
        }

        [Fact]
        public void SectionBecomesASecurityConfig()
        {
            // Covers top-level provider settings, a location with attributes, its nested
            // SessionCache and ProhibitedTokenLocations, and the section-wide SessionCache
            // attributes.
            SecurityConfig config = Assert.IsType<SecurityConfig>(CreateSection(
                "<AuthenticationProvider>" + Web.XmlAuthentication + "</AuthenticationProvider>"
                + "<PreferenceProvider>Prefs</PreferenceProvider>"
                + "<ThrowOnFailedAuthentication>false</ThrowOnFailedAuthentication>"
                + "<TokenLocations><Location type=\"Header\" name=\"TF_TK\" exclusive=\"true\" blockUrlsThatMatch=\"/admin/\">"
                + "<SessionCache enabled=\"false\" /><ProhibitedTokenLocations><Location type=\"Cookie\" name=\"old\" /></ProhibitedTokenLocations>"
                + "</Location></TokenLocations>"
                + "<SessionCache timeout=\"60\" cachePreferences=\"false\" provider=\"" + Web.SessionStateCache + "\" />"));

            Assert.Equal(Web.XmlAuthentication, config.AuthenticationProvider);
            Assert.Equal("Prefs", config.PreferenceProvider);
            Assert.False(config.ThrowOnFailedAuthentication);
            TokenLocation location = Assert.Single(config.TokenLocations);
            // This equality holds even though the parsed location is exclusive and has a block
            // pattern, so TokenLocation equality is expected to rest on name and type alone.
            Assert.Equal(new TokenLocation("TF_TK", LocationType.Header), location);
            Assert.True(location.Exclusive);
            Assert.Equal("/admin/", location.BlockUrlsThatMatch);
            Assert.False(location.SessionCacheInfo.Enabled);
            Assert.Equal(new TokenLocation("old", LocationType.Cookie), Assert.Single(location.ProhibitedTokenLocations));
            Assert.Equal(60, config.SessionCacheInfo.Timeout);
            Assert.False(config.SessionCacheInfo.CachePreferences);
            Assert.Equal(Web.SessionStateCache, config.SessionCacheInfo.ProviderName);
        }

        [Fact]
        public void SectionWithAnUnknownElementFailsValidation()
        {
            // Only TokenLocations, in the plural, is a known element, so the singular name fails
            // schema validation, and the message is expected to name it.
            ConfigurationErrorsException e = Assert.Throws<ConfigurationErrorsException>(() => CreateSection("<TokenLocation />"));

            Assert.StartsWith("An Error was encountered while trying to validate the configuration area. Message from the Schema Validator is:", e.Message);
            Assert.Contains("TokenLocation", e.Message);
        }

        [Fact]
        public void ProviderHelperCreatesTheNamedProvider()
        {
            Assert.IsType<MockAuthenticationProvider>(ProviderHelper.CreateAuthenticationProvider(typeof(MockAuthenticationProvider).AssemblyQualifiedName));
            Assert.IsType<XmlAuthorizationProvider>(ProviderHelper.CreateAuthorizationProvider(Web.XmlAuthorization));
        }

        [Fact]
        public void ProviderHelperTellsWhyAProviderCannotBeMade()
        {
            // An empty type name gives an ArgumentNullException rather than the ArgumentException
            // that an unknown type gives.
            Assert.Throws<ArgumentNullException>(() => ProviderHelper.CreateAuthenticationProvider(string.Empty));
            Assert.Equal(ProviderMessage, Assert.Throws<ArgumentException>(() => ProviderHelper.CreateAuthenticationProvider("Minerex.Financial.Framework.Security.Mock.NoSuchProvider" + Web.Library)).Message);
            // System.Object loads fine but is not an authentication provider. That case becomes a
            // TFSecurityException with the same message as an unknown type.
            Assert.Equal(ProviderMessage, Assert.Throws<TFSecurityException>(() => ProviderHelper.CreateAuthenticationProvider(typeof(object).AssemblyQualifiedName)).Message);
        }

        [Fact]
        public void SecurityExceptionIsTracedAsAnError()
        {
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            // The listener is added only around the constructor and is removed in finally, so
            // later tests don't write into this StringWriter.
            Trace.Listeners.Add(listener);
            try
            {
                // The exception is only constructed, never thrown; the tracing is expected to
                // happen in its constructor.
                new TFSecurityException("No security token found");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("Error", trace.ToString());
            Assert.Contains("Minerex.Financial.Framework.Security.TFSecurityException: No security token found", trace.ToString());
        }
    }
}
