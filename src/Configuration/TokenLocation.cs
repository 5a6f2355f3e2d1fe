using System;
using System.Xml.Serialization;

namespace Minerex.Financial.Framework.Security.Configuration
{
    /// <summary>
    /// A simple structure containg a TokenLocation and the token Name (such as "TF_TK")
    /// </summary>
    [XmlRoot("Location")]
    public class TokenLocation : ITokenLocation
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Minerex.Financial.Framework.Security.Configuration.TokenLocation"/> class.
        /// </summary>
        public TokenLocation() {}
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Minerex.Financial.Framework.Security.Configuration.TokenLocation"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="location">The location.</param>
        public TokenLocation(string name, LocationType location) {
            _name           = name;
            _location       = location;
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty {
            // A location with no name counts as empty whatever its type or provider settings.
            get { return String.IsNullOrEmpty(_name); }
        }

        private LocationType   _location;
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        [XmlAttribute("type")]
        public virtual LocationType Location
        {
            get { return _location; }
            set { _location = value; }
        }

        private string _name;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _authenticationProvider;
        /// <summary>
        /// Gets or sets the authentication provider.
        /// </summary>
        /// <value>The authentication provider.</value>
        [XmlAttribute("authenticationProvider")]
        public string AuthenticationProvider {
            get { return _authenticationProvider; }
            set { _authenticationProvider = value; }
        }

        private string _preferenceProvider;
        /// <summary>
        /// Gets or sets the preference provider.
        /// </summary>
        /// <value>The preference provider.</value>
        [XmlAttribute("preferenceProvider")]
        public string PreferenceProvider {
            get { return _preferenceProvider; }
            set { _preferenceProvider = value; }
        }

        private string _authorizationProvider;
        /// <summary>
        /// Gets or sets the authorization provider.
        /// </summary>
        /// <value>The authorization provider.</value>
        [XmlAttribute("authorizationProvider")]
        public string AuthorizationProvider
        {
            get { return _authorizationProvider; }
            set { _authorizationProvider = value; }
        }

        private bool _exclusive;
        [XmlAttribute("exclusive")]
        public virtual bool Exclusive {
            get { return _exclusive; }
            set { _exclusive = value; }
        }

        /// <summary>
        /// Unlike SecurityConfig.SessionCacheInfo, this is not defaulted and stays null when the
        /// element is absent.
        /// </summary>
        private CacheInfo _sessionCache;
        [XmlElement("SessionCache")]
        public virtual CacheInfo SessionCacheInfo {
            get { return _sessionCache; } 
            set { _sessionCache = value; }    	
        }

        private string _onlyAllowUrlsThatMatch;
        [XmlAttribute("onlyAllowUrlsThatMatch")]
        public virtual string OnlyAllowUrlsThatMatch
        {
            get { return _onlyAllowUrlsThatMatch; }
            set { _onlyAllowUrlsThatMatch = value; }
        }

        private string _blockUrlsThatMatch;
        [XmlAttribute("blockUrlsThatMatch")]
        public virtual string BlockUrlsThatMatch
        {
            get { return _blockUrlsThatMatch; }
            set { _blockUrlsThatMatch = value; }
        }

        /// <summary>
        /// Starts as an empty array so callers can iterate it without a null check when the element
        /// is absent.
        /// </summary>
        private TokenLocation[] _prohibitedTokenLocations = new TokenLocation[0];
        [XmlArrayItem("Location", typeof(TokenLocation))]
        public virtual TokenLocation[] ProhibitedTokenLocations {
            get { return _prohibitedTokenLocations; }
            set { _prohibitedTokenLocations = value; }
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
            
            TokenLocation other = (TokenLocation) obj;
            // Equality uses only Location and Name; the provider overrides, URL filters, cache and
            // Exclusive are ignored. SecurityConfig.Equals compares TokenLocations through this.
            return other.Location == this.Location && other.Name == this.Name;
        }
        
        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>Hash code for class</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal locations always hash alike.
            object[] objs = new object[4] {Name, ";", Location, ";"};

            return String.Concat(objs).GetHashCode();
        }

    }


    /// <summary>
    /// Supported token-generation sources
    /// </summary>
    public class SsoConfig
    {
        public SsoConfig()
        {
        }
        /// <summary>
        /// Fixed names of the SSO sources; these properties are read-only and are not set from
        /// configuration.
        /// </summary>
        public string FCWeb { get { return "FCWeb"; } }
        public string Ilx { get { return "ILX"; } }
        public string Athena { get { return "Athena"; } }
    }
}
