/*
 * Holds one user's identity as plain fields: names, subject, seed-user and firm IDs, the session
 * token and the name of the provider that made it. A non-empty token alone makes the identity
 * authenticated. Single sign-on credentials are fetched per system on first request and kept in a
 * dictionary. The session and user caches are not filled here; TFSecurityProvider assigns them
 * when it creates the identity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Web;
using Minerex.Financial.Framework.Security.Caching;

namespace Minerex.Financial.Framework.Security
{
    /// <summary>
    /// Deriving from MarshalByRefObject makes remoting pass a proxy across application domains,
    /// while Serializable allows the object to be serialized by value.
    /// </summary>
    [Serializable]
    public class TFIdentity : MarshalByRefObject, ITFIdentity
    {
        private string _token;
        private string _authProvider;
        private string _name;
        private string _displayName;
        private string _subId;
        private string _seedUserSubId;
        private string _firmId;
        private IPreferenceProvider _preferenceProvider;
        private ICacheProvider _sessionCache;
        private ICacheProvider _userCache;
        /// <summary>
        /// Keyed by system name. A value can be null, because every lookup is stored, even one that
        /// found nothing.
        /// </summary>
        Dictionary<string, NetworkCredential> _ssoCredentials = new Dictionary<string, NetworkCredential>();

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "Token = {0}, Name = {1}, DisplayName = {2}, SubId = {3}, SeedUserSubId = {4}, FirmId = {5}\n",
                _token, _name, _displayName, _subId, _seedUserSubId, _firmId);
            // Null entries, stored for systems with no credentials, are skipped; the credential's
            // Domain is printed as the system.
            if(_ssoCredentials.Count > 0) {
                foreach(NetworkCredential credential in _ssoCredentials.Values) {
                    if(credential == null)
                        continue;
                    sb.AppendFormat(CultureInfo.InvariantCulture, "SSO Record: {{System = {0}, Username = {1}}}\n", credential.Domain, credential.UserName);
                }
            }

            if(_preferenceProvider != null) {
                sb.Append(_preferenceProvider.ToString());
            }
            return sb.ToString();
        }

        public TFIdentity()
        {
        }

        /// <summary>
        /// Note the argument order: subId comes before firmId, and token before authProvider.
        /// </summary>
        public TFIdentity(string name, string displayName, string subId, string firmId, string token, string authProvider)
        {
            _name = name;
            _displayName = displayName;
            _token = token;
            _authProvider = authProvider;
            _subId = subId;
            _firmId = firmId;
        }

        public TFIdentity(TFIdentity source)
        {
            _name = source._name;
            _displayName = source._displayName;
            _token = source._token;
            _authProvider = source._authProvider;
            _subId = source._subId;
            _firmId = source._firmId;
            _seedUserSubId = source._seedUserSubId;
            // The SSO dictionary is shared, not copied, so credentials fetched through either
            // identity appear in both. The session and user caches are not carried over and start
            // null.
            _ssoCredentials = source._ssoCredentials;
            _preferenceProvider = source._preferenceProvider;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "mustHandle can be false when we don't care; we simply wont initialize anything")]
        public virtual bool SetupClient(object target, bool mustHandle) {
            if(target != null) {
                if(mustHandle)
                    throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, "{0} cannot initialize client of type {1}", GetType(), target.GetType()));
            }
            return false;
        }

        #region System.Security.Principal.IIdentity Members

        public virtual string Name
        {
            // Name and DisplayName read as empty strings when unset, while SubId, FirmId and the
            // other fields may come back null.
            get { return _name ?? String.Empty; }
            set { _name = value; }
        }

        #endregion System.Security.Principal.IIdentity Members

        #region Tf Interface

        public virtual string DisplayName
        {
            get { return _displayName ?? String.Empty; }
            set { _displayName = value; }
        }

        public virtual string SubId
        {
            get { return _subId; }
            set { _subId = value; }
        }

        public virtual string SeedUserSubId
        {
            get { return _seedUserSubId; }
            set { _seedUserSubId = value; }
        }

        public virtual string FirmId
        {
            get { return _firmId; }
            set { _firmId = value; }
        }

        public virtual bool IsAuthenticated
        {
            get
            {
                // Example: a token of "abc" gives true, while null or "" gives false.
                return ((_token != null) && (_token.Length != 0));
            }
        }

        public virtual string AuthenticationType
        {
            get { return _authProvider; }
            set { _authProvider = value; }
        }

        public virtual string Token
        {
            get { return _token; }
            set { _token = value; }
        }
        #endregion Tf Interface

        #region Object overrides

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not interested in checking if the object derives from Tf.  May as well check the type name specifically")]
        public override bool Equals(object obj) {
            // Equality requires the exact same runtime type, so a subclass instance never equals a
            // plain TFIdentity, even with identical fields.
            if(obj == null || GetType() != obj.GetType()) 
                return false;
            
            TFIdentity id = (TFIdentity)obj;
                
            // DisplayName, SubId and SeedUserSubId are ignored, so two identities differing only
            // in those compare equal.
            return id.AuthenticationType == AuthenticationType && id.IsAuthenticated == IsAuthenticated && id.Name == Name && id.Token == Token && id.FirmId == FirmId;
            
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Not interested")]
        public override int GetHashCode() {
            // Hashes the same five values Equals compares, joined with ';', so equal identities
            // hash alike.
            return
                (AuthenticationType + ';' + IsAuthenticated + ';' + Name + ';' + FirmId + ';' + Token).GetHashCode();
        }

        #endregion Object overrides

        /// <summary>
        /// The first call for a system asks InternalGetSsoCredentials and stores the answer, even
        /// null, so later calls return it without asking again.
        /// </summary>
        public NetworkCredential GetSsoCredentials(string systemName) {
            if(!_ssoCredentials.ContainsKey(systemName)) {
                _ssoCredentials[systemName] = InternalGetSsoCredentials(systemName);
            }
            return _ssoCredentials[systemName];
        }

        internal Dictionary<string, NetworkCredential> SsoCredentials
        {
            get { return _ssoCredentials; }
            set { _ssoCredentials = value; }
        }

        /// <summary>
        /// Hook for subclasses; this base has no source of credentials and returns null.
        /// </summary>
        protected virtual NetworkCredential InternalGetSsoCredentials(string systemName) {
            return null;
        }

        public virtual IPreferenceProvider PreferenceProvider
        {
            get { return _preferenceProvider; }
            set { _preferenceProvider = value; }
        }

        /// <summary>
        /// Fallback used by TFSecurityProvider when the configured preference provider type cannot
        /// be loaded; this base supplies none.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value", Justification = "Convenience for future implementors")]

        public virtual IPreferenceProvider CreateDefaultPreferenceProvider()
        {
            return null;
        }
        /// <summary>
        /// Assigned by TFSecurityProvider.CreateIdentity when null. The session cache is built with
        /// the token and expires with the session, while the user cache is built with SubId and an
        /// expiry of DateTime.MaxValue.
        /// </summary>
        public ICacheProvider SessionCache
        {
            get { return _sessionCache; }
            set { _sessionCache = value; }
        }

        public ICacheProvider UserCache
        {
            get { return _userCache; }
            set { _userCache = value; }
        }
    }
}
