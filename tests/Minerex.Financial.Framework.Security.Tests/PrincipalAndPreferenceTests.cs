/*
 * Checks role and Thomlet checks on a principal and MockPreferenceProvider's saving and change
 * event, both with and without batch mode. It also checks that TFPreferenceProvider.Current
 * belongs to the user who was just authenticated, through the XML provider and through a decorator
 * over it.
 */
using System.Collections.Generic;
using Minerex.Financial.Framework.Security;
using Minerex.Financial.Framework.Security.Configuration;
using Minerex.Financial.Framework.Security.Mock;
using Xunit;

namespace Minerex.Financial.Framework.Security.Tests
{
    /// <summary>
    /// Roles and Thomlets on a principal, and the preferences its identity carries.
    /// </summary>
    public class PrincipalAndPreferenceTests
    {
        [Fact]
        public void RolesComeFromRolesAndThomletRolesFromTheEntitlement()
        {
            // A blank TFIdentity is enough here, because ThomletPrincipal takes its roles from
            // LoadRoles and not from the identity.
            ThomletPrincipal principal = new ThomletPrincipal(new TFIdentity());

            Assert.True(principal.IsInRole("Trader"));
            Assert.False(principal.IsInRole("Admin"));
            // For a role such as "Thomlet.7", IsInRole is expected to pass the part after the
            // prefix to IsEntitledToThomlet, as AskedThomlet then shows.
            Assert.False(principal.IsInRole("Thomlet.7"));
            Assert.Equal("7", principal.AskedThomlet);
            Assert.True(principal.IsInRole("Thomlet.42"));
        }

        [Fact]
        public void PreferenceIsSavedAtOnceOutsideBatchMode()
        {
            MockPreferenceProvider preferences = new MockPreferenceProvider(new TFIdentity());
            preferences.MockPreferences["Theme"] = "dark";
            preferences.MockPreferences["Language"] = "en";
            IDictionary<string, object> changed = null;
            preferences.PreferencesChanged += (sender, e) => changed = e.ChangedPreferences;

            preferences.SetPreference("Theme", "light");

            // Outside batch mode, only the changed key reaches both the event and the saved set,
            // and it does so at once; the untouched "Language" reaches neither.
            Assert.Equal(new Dictionary<string, object> { { "Theme", "light" } }, changed);
            Assert.Equal(new Dictionary<string, object> { { "Theme", "light" } }, preferences.SavedPreferences);
            Assert.Equal("light", preferences.GetPreference("Theme"));
        }

        [Fact]
        public void BatchModeSavesOnlyOnCommit()
        {
            MockPreferenceProvider preferences = new MockPreferenceProvider(new TFIdentity());
            // In batch mode, saving waits for CommitChanges, but values that are still pending can
            // already be read back.
            preferences.BatchMode = true;

            preferences.SetPreference("Theme", "light");
            preferences.SetPreference("Language", "de");

            Assert.Empty(preferences.SavedPreferences);
            Assert.Equal("de", preferences.GetPreference("Language"));
            preferences.CommitChanges();
            Assert.Equal(2, preferences.SavedPreferences.Count);
        }

        [Theory]
        [InlineData(typeof(XmlAuthenticationProvider))]
        [InlineData(typeof(ProviderTests.TracingProvider))]
        public void CurrentPreferencesAreTheAuthenticatedUsers(System.Type authenticationProvider)
        {
            // Both providers are expected to yield bob, whose Language preference in the users
            // file is "en". The decorator case shows that Current still reaches the wrapped
            // identity's preferences.
            TokenLocation location = Web.Location(LocationType.QueryString);
            location.AuthenticationProvider = authenticationProvider.AssemblyQualifiedName;
            Web.Configure(location);
            Web.Request("TF_TK=BOB-TOKEN");

            Web.Authenticate();

            Assert.Equal("en", TFPreferenceProvider.Current.GetPreference("Language"));
            Assert.Equal("bob", TFPreferenceProvider.Current.Identity.Name);
        }
    }
}
