using System;
using System.Diagnostics;
using System.Configuration;
using System.Reflection;
using System.Xml.Serialization;

namespace Minerex.Financial.Framework.Security.Configuration
{
    [XmlRoot("Minerex.Financial.Framework.Security")]
    public class SecurityConfig : ISecurityConfig
    {
        private string _authenticationProvider;
        private string _authorizationProvider;
        private string _preferenceProvider;
        private UrlRedirect _loginRedirect;
        private UrlRedirect _trackingCodeRedirect;
        private string _verifyThomletIdForUrls;
        private string _ignoreUrls;
        private bool _throwOnFailedAuthentication = true;

        private SsoConfig _ssoConfig = new SsoConfig();
        private CacheInfo _sessionCacheInfo = new CacheInfo();

        private TokenLocation[] _tokenLocations = new TokenLocation[0];

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Minerex.Financial.Framework.Security.SecurityConfig"/> class.
        /// </summary>
        public SecurityConfig()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Minerex.Financial.Framework.Security.SecurityConfig"/> class.
        /// </summary>
        /// <param name="authenticationProvider">The authentication provider.</param>
        /// <param name="authorizationProvider">The authorization provider.</param>
        /// <param name="tokenLocations">The token locations.</param>
        public SecurityConfig(string authenticationProvider, string authorizationProvider, 
            TokenLocation[] tokenLocations) {
            this._authenticationProvider = authenticationProvider;
            this._authorizationProvider = authorizationProvider;
            this._tokenLocations = tokenLocations;
        }
        #endregion

        /// <summary>
        /// Gets sso config.
        /// </summary>
        /// <value>The sso.</value>
        public SsoConfig Sso {
            get { return _ssoConfig; }
        }

        /// <summary>
        /// Gets or sets the authentication provider.
        /// </summary>
        /// <value>The authentication provider.</value>
        public virtual string AuthenticationProvider
        {
            get { return _authenticationProvider; }
            set { _authenticationProvider = value; }
        }

        /// <summary>
        /// Gets or sets the authorization provider.
        /// </summary>
        /// <value>The authorization provider.</value>
        public virtual string AuthorizationProvider
        {
            get { return _authorizationProvider; }
            set { _authorizationProvider = value; }
        }

        /// <summary>
        /// Where to redirect when user doesn't have sufficient privilege 
        /// </summary>
        [XmlElement("LoginRedirect")]
        public virtual UrlRedirect LoginRedirect
        {
            get { return _loginRedirect; }
            set { _loginRedirect = value; }
        }

        /// <summary>
        /// Gets or sets the tracking code redirection url.
        /// </summary>
        /// <value>The tracking code redirect.</value>
        [XmlElement("TrackingCodeRedirect")]
        public virtual UrlRedirect TrackingCodeRedirect {
            get { return _trackingCodeRedirect; }
            set { _trackingCodeRedirect = value; }
        }

        /// <summary>
        /// comma separated list of URLs in which to verify the TF_TK contains a thomletId
        /// </summary>
        public virtual string VerifyThomletIdForUrls
        {
            get { return _verifyThomletIdForUrls; }
            set { _verifyThomletIdForUrls = value; }
        }
        /// <summary>
        /// Gets or sets the ignore URLs.
        /// </summary>
        /// <value>The ignore URLs.</value>
        public virtual string IgnoreUrls {
            get { return _ignoreUrls; }
            set { _ignoreUrls = value; }
        }
        /// <summary>
        /// Gets or sets the preference provider for the Application
        /// </summary>
        /// <value>The preference provider.</value>
        public virtual string PreferenceProvider
        {
            get { return this._preferenceProvider; }
            set { this._preferenceProvider = value; }
        }
        /// <summary>
        /// Gets or sets the token locations.
        /// </summary>
        /// <value>The token locations.</value>
        [XmlArrayItem("Location", typeof(TokenLocation))]
        public virtual TokenLocation[] TokenLocations
        {
            get { return _tokenLocations; }
            set { _tokenLocations = value; }
        }
        /// <summary>
        /// Gets information about the client-session cache
        /// </summary>
        [XmlElement("SessionCache")]
        public virtual CacheInfo SessionCacheInfo {
            get {
                if (_sessionCacheInfo == null) {
                    _sessionCacheInfo = new CacheInfo();
                }
                return _sessionCacheInfo; 
            }
            set { _sessionCacheInfo = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to throw a TFAuthenticationException if InvalidCredentialsException is thrown during the AuthenticationHandlers PostAuthenticateRequest event.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [throw on failed authentication]; otherwise, <c>false</c>.
        /// </value>
        public bool ThrowOnFailedAuthentication {
            get { return this._throwOnFailedAuthentication; }
            set { this._throwOnFailedAuthentication = value; }
        }


        /// <summary>
        /// Memberwise equals 
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            
            SecurityConfig other = (SecurityConfig) obj;
            return other.AuthenticationProvider == this.AuthenticationProvider &&
                other.AuthorizationProvider == this.AuthorizationProvider &&
                CompareArrays(other.TokenLocations, this.TokenLocations);
        }
        
        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Hash code for class</returns>
        public override int GetHashCode()
        {
            object[] objs = new object[3] { AuthenticationProvider, ";", AuthorizationProvider};
            int hashcode = String.Concat(objs).GetHashCode();
            
            if (TokenLocations != null)
            {
                foreach (TokenLocation tokenLocation in TokenLocations)
                    hashcode ^= tokenLocation.GetHashCode();
            }
            
            return hashcode;
        }

        private static bool CompareArrays(Array array1, Array array2) {
            if (array1 == null && array2 == null)
                return true;
            if (array1 == null || array2 == null)
                return false;
            if (array1.Length != array2.Length)
                return false;
            for (int i=0; i < array1.Length; i++) {
                if (!array1.GetValue(i).Equals(array2.GetValue(i))) {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Singleton access class pull current configuration from the web.config
    /// </summary>
    public sealed class SecurityConfigManager
    {
        private static ISecurityConfig _config;
        private const string DEFAULT_CONFIGURATION_SECTION_NAME = "Minerex.Financial.Framework.Security";

        private SecurityConfigManager() { /* to prevent instance creation */ }

        /// <summary>
        /// Walks the configuration file to find the configuration section for security
        /// </summary>
        public static string SecurityConfigurationSectionName
        {
            get {
                System.Configuration.Configuration curConfig =System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("/");

                // walk through all sections
                foreach (ConfigurationSection section in curConfig.Sections) {
                    // do we have a type (a section with no type name is passed over)
                    string typeName = section.SectionInformation.Type;
                    Type type       = typeName != null ? Type.GetType(typeName, false) : null;

                    // does it implemeent the Security Framework?
                    if (type != null) {
                        Type[] interfaces = type.GetInterfaces();
                        bool implementsISecuritySectionHandler = (Array.IndexOf(interfaces, typeof(ISecuritySectionHandler)) >= 0);

                        if (implementsISecuritySectionHandler)
                        {
                            string name = section.SectionInformation.Name;
                            Debug.WriteLine(string.Format("Identified [{0}] as security configuration section", name));
                            return name;
                        }
                    }
                }

                return DEFAULT_CONFIGURATION_SECTION_NAME;
            }
        }

        /// <summary>
        /// Gets the current configuration for the assembly.  This is set on a per-appliation
        /// and element basis
        /// </summary>
        public static ISecurityConfig Configuration
        {
            get {
                if (_config == null)
                    SecurityConfigManager.Refresh();

                return _config ?? new SecurityConfig();
            }

            //intentially left wide-open
            //NOTE: If set to null, next call to Configuration will do an implicit call to Refresh
            set { _config = value; }
        }

        /// <summary>
        /// Reloads the security configuration section from the application's configuration file
        /// </summary>
        public static void Refresh()
        {
            string configSectionName = SecurityConfigurationSectionName;
            _config = (ISecurityConfig) System.Configuration.ConfigurationManager.GetSection(configSectionName);
#if DEBUG
            DateTime now = DateTime.Now;
            Debug.WriteLine(string.Format(@"Configuration.Refresh() - security configuration refreshed at {0}", now.ToLongTimeString() + "." + now.Millisecond));
#endif
        }


    }
}
