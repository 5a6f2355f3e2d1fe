namespace Minerex.Financial.Framework.Security.Mock
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Security.Principal;
    using System.Xml;
    using Minerex.Financial.Framework.Security.Properties;

    /// <summary>
    /// Test login provider that reads users, single-sign-on credentials and preferences from one
    /// XML file shared by every instance through static fields.
    /// </summary>
    public class XmlAuthenticationProvider : IAuthenticationProvider
    {
        #region Constants

        /// <summary> XML namespace for the file containing user mock data </summary>
        public const string XmlNamespace = "http://security.schemas.tfn.minerex.com/Monitoring/MockUsers/2008-03-13/";

        /// <summary> XML namespace prefix to use for XML queries </summary>
        public const string XmlNamespacePrefix = "mu:";

        #endregion Constants


        #region Fields

        /// <summary>
        /// Read once when the type is first used, so a change to this app setting needs an
        /// application restart to take effect.
        /// </summary>
        private static string _xmlFile = (string)new AppSettingsReader().
             GetValue("Minerex.Financial.Framework.Security.Mock.XmlFile", typeof(string));

        static XmlDocument _mockData;
        static XmlNamespaceManager _namespaceManager;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Descriptive name of this provider.
        /// </summary>
        public string ProviderName
        {
            get { return "Mock, XML-based authentication provider"; }
        }

        /// <summary>
        /// Retrieves the XmlNamespaceManager needed to parse our mock data file.
        /// </summary>
        public static XmlNamespaceManager NamespaceManager
        {
            get { return _namespaceManager; }
        }

        /// <summary>
        /// Retrieves the root XmlNode for our mock data file.
        /// </summary>
        public static XmlNode MockData
        {
            get
            {
                // Not locked, so two first requests at the same time may each build and load a
                // document; the last one assigned wins.
                if (_mockData == null)
                {
                    XmlDocument mockData = new XmlDocument();
                    // With no resolver, external entities and DTD references in the file are not
                    // fetched.
                    mockData.XmlResolver = null;
                    // The manager must share the document's name table, and it is created before
                    // Load, so NamespaceManager is null until MockData has been read at least
                    // once.
                    _namespaceManager = new XmlNamespaceManager(mockData.NameTable);
                    _namespaceManager.AddNamespace("mu", XmlNamespace);

                    mockData.Load(_xmlFile);
                    // The schema is added after Load and checked by Validate; a file that breaks
                    // the embedded schema throws here on every call, since only a document that
                    // has validated is kept.
                    mockData.Schemas.Add(XmlNamespace, XmlReader.Create(new StringReader(Resources.MockUsers_xsd)));
                    mockData.Validate(null);
                    _mockData = mockData;
                }

                return _mockData;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Validate the user and return ITFIdentity.
        /// </summary>
        /// <param name="userName"> user name passed</param>
        /// <param name="password">password passed</param>
        /// <returns>ITFIdentity if login is authenticated</returns>
        /// <exception cref="SecurityException">when user is not authorized</exception>
        public ITFIdentity Login(string userName, string password)
        {
            // A missing user and a wrong password give the same null, so the exception below does
            // not say which one failed.
            XmlNode user = GetUserElement(userName, password);
            if (user == null)
                throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "no user found with username = '{0}' and the given password", userName));

            return CreateIdentity(user);
        }

        /// <summary>
        /// Checks whether the identity is authenticated.
        /// </summary>
        /// <param name="identity">TF Identity</param>
        /// <returns>true or false.</returns>
        public bool Validate(ITFIdentity identity)
        {
            // Only trusts the flag carried by the identity; the XML file is not consulted again.
            return identity.IsAuthenticated;
        }

        /// <summary>
        /// Validate ticket against Xml data file.
        /// </summary>
        /// <param name="token">userSessionToken</param>
        /// <returns>true or false.</returns>
        public bool Validate(string token)
        {
            // A token that no user has answers false.
            return (GetUserElement(token) != null);
        }

        /// <summary>
        /// Pulls a certain UserElement node out of our mock data based on the session ticket.
        /// </summary>
        /// <param name="sessionToken">users session ticket</param>
        /// <returns>XmlNode</returns>
        public static XmlNode GetUserElement(string sessionToken)
        {
            // Linear scan over every User element on each call; the first match in document order
            // wins if tokens repeat.
            foreach (XmlNode user in MockData.SelectNodes("//mu:User", NamespaceManager))
                if (HasAttributeValue(user, "sessionToken", sessionToken))
                    return user;
            return null;
        }

        /// <summary>
        /// Pulls a certain UserElement node out of our mock data based on username and password.
        /// </summary>
        /// <param name="userName">login username</param>
        /// <param name="password">login password</param>
        /// <returns>XmlNode</returns>
        public static XmlNode GetUserElement(string userName, string password)
        {
            // Both attributes must match exactly and case-sensitively; a null argument is compared
            // as an empty string.
            foreach (XmlNode user in MockData.SelectNodes("//mu:User", NamespaceManager))
                if (HasAttributeValue(user, "userName", userName) && HasAttributeValue(user, "password", password))
                    return user;
            return null;
        }


        /// <summary>
        /// Generate the identity from the token.
        /// </summary>
        /// <param name="token">passed user session ticket.</param>
        /// <returns>TFIdentity</returns>
        /// <exception cref="SecurityException">when user is not authorized</exception>
        public ITFIdentity CreateIdentity(string token)
        {
            XmlNode user = GetUserElement(token);
            if (user == null)
                throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "no session found with token = '{0}'", token));

            return CreateIdentity(user);
        }


        /// <summary>
        /// Returns an empty string, never null, when the element or the attribute is missing.
        /// </summary>
        public static string GetAttribute(XmlNode element, string attributeName)
        {
            if (element == null || element.Attributes[attributeName] == null)
                return string.Empty;

            return element.Attributes[attributeName].Value;
        }

        #region Private Methods
        /// <summary>
        /// Retrieves a user element node, and creates an identity out of it.
        /// </summary>
        private ITFIdentity CreateIdentity(XmlNode userElement)
        {
            // The name is read from "userName", the attribute that the lookup matches on.
            TFIdentity identity = new TFIdentity(GetAttribute(userElement, "userName"), GetAttribute(userElement, "displayName"), GetAttribute(userElement, "subId"), GetAttribute(userElement, "firmId"), GetAttribute(userElement, "sessionToken"), this.ProviderName);

            identity.SeedUserSubId = GetAttribute(userElement, "seedSubId");

            XmlNode ssoCredentialsNode = userElement.SelectSingleNode("mu:SsoCredentials", NamespaceManager);
            if (ssoCredentialsNode != null)
            {
                Dictionary<string, NetworkCredential> credentials = new Dictionary<string, NetworkCredential>();
                // Adding to the dictionary throws ArgumentException when two credentials share a
                // system, and a missing attribute throws NullReferenceException.
                foreach (XmlElement credUnit in ssoCredentialsNode.SelectNodes("mu:SsoCredential", NamespaceManager))
                    credentials.Add(credUnit.Attributes["system"].Value, new NetworkCredential(credUnit.Attributes["userName"].Value, credUnit.Attributes["password"].Value, credUnit.Attributes["system"].Value));

                identity.SsoCredentials = credentials;
            }

            // A fresh preference store is built for each identity, so preferences saved through
            // one login are not seen by the next.
            MockPreferenceProvider prefsStore = new MockPreferenceProvider(identity);
            identity.PreferenceProvider = prefsStore;
            XmlNode prefs = userElement.SelectSingleNode("mu:Preferences", NamespaceManager);

            // A duplicate preference name throws ArgumentException from Add.
            if (prefs != null)
                foreach (XmlNode preference in prefs.SelectNodes("mu:Preference", NamespaceManager))
                    prefsStore.MockPreferences.Add(preference.Attributes["name"].Value, preference.Attributes["value"].Value);

            return identity;
        }

        /// <summary>
        /// Checks whether the element carries the attribute with exactly the given value.
        /// </summary>
        private static bool HasAttributeValue(XmlNode element, string attributeName, string value)
        {
            XmlAttribute attribute = element.Attributes[attributeName];
            // A null value matches only an attribute that is present and empty, never a missing
            // attribute.
            return attribute != null && attribute.Value == (value ?? string.Empty);
        }
        #endregion Private Methods


        /// <summary>
        /// Logout user from the session.
        /// </summary>
        /// <param name="identity">passed user Identity</param>
        public void Logout(ITFIdentity identity)
        {
            //not implemented.
        }


        /// <summary>
        /// Logout user from the session.
        /// </summary>
        /// <param name="token">passed user session ticket</param>
        public void Logout(string token)
        {
            //not implemented.
        }

        /// <summary>
        /// GetTtl
        /// </summary>
        public TimeSpan GetTtl(ITFIdentity identity)
        {
            // Every identity gets the same fixed lifetime of 24 hours.
            return new TimeSpan(24, 0, 0);
        }

        #endregion Methods
    }
}
