/*
 * Authenticates one HTTP request: it finds the security token in the configured request locations,
 * picks providers, builds or reuses a cached principal, and installs that principal on the thread
 * and HttpContext. AuthenticateRequest reads Token, which runs EnsureTokenInfo to resolve _token
 * and _tokenLocation. The provider-name properties then prefer the chosen location over
 * configuration and the built-in defaults. CreatePrincipal consults the session cache before
 * calling the providers and stores what they build. Providers, token and location are kept once
 * found, and most steps read HttpContext.Current.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web;
using System.Security;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Configuration;
using Minerex.Financial.Framework.Security.Caching;
using Minerex.Financial.Framework.Security.Configuration;
using Minerex.Financial.Framework.Security.Properties;
using Minerex.Financial.Framework.Security.Mock;

namespace Minerex.Financial.Framework.Security
{
    public class TFSecurityProvider
    {
        /// <summary>
        /// The raw token is appended without a separator, so token "abc" is cached under this
        /// prefix followed directly by "abc", and an empty token under the bare prefix.
        /// </summary>
        readonly string PrincipalCacheKeyPrefix = "Minerex.Financial.Framework.Security.Principal";
        /// <summary>
        /// Assembly-qualified type names, tried last when neither the token location nor
        /// configuration names a provider.
        /// </summary>
        public const string DefaultAuthenticationProvider = "Minerex.Financial.Dsws.Security.DswsAuthenticationProvider, Minerex.Financial.Dsws.Security";
        public const string DefaultAuthorizationProvider = "Minerex.Financial.Dsws.Security.DswsAuthorizationProvider, Minerex.Financial.Dsws.Security";
        private TokenLocation _tokenLocation;
        private string _token;
        private IAuthenticationProvider _authenticationProvider;
        private IAuthorizationProvider _authorizationProvider;
        /// <summary>
        /// Filled by the caller before token resolution; GetTokenValue reads it for SoapHeader
        /// locations. StringDictionary keys ignore case.
        /// </summary>
        private readonly StringDictionary _soapHeaders = new StringDictionary();

        public TFSecurityProvider()
        {
        }

        public virtual ISecurityConfig Configuration
        {
            get { return SecurityConfigManager.Configuration; }
        }

        public virtual StringDictionary SoapHeaders
        {
            get { return _soapHeaders; }
        }

        public IAuthenticationProvider AuthenticationProvider
        {
            get
            {
                // Created once per instance. Resolving the name reads TokenLocation, which
                // triggers the token search if it has not yet run.
                if (_authenticationProvider == null)
                {
                    _authenticationProvider = CreateAuthenticationProvider(AuthenticationProviderName);
                }
                return _authenticationProvider;
            }
        }

        public IAuthorizationProvider AuthorizationProvider
        {
            get
            {
                if (_authorizationProvider == null)
                {
                    _authorizationProvider = CreateAuthorizationProvider(AuthorizationProviderName);
                }
                return _authorizationProvider;
            }
        }

        public virtual TokenLocation TokenLocation
        {
            get
            {
                EnsureTokenInfo();
                // If no location produced a token, an empty-constructed TokenLocation stands in,
                // so the provider-name properties can read it without null checks.
                if (_tokenLocation == null)
                {
                    _tokenLocation = new TokenLocation();
                }
                return _tokenLocation;
            }
        }

        private CacheInfo SessionCacheInfo
        {
            // Cache settings on the token location take precedence over the configured defaults.
            get { return TokenLocation.SessionCacheInfo ?? Configuration.SessionCacheInfo; }
        }

        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "Specific interface needed")]
        protected virtual string Token
        {
            get
            {
                EnsureTokenInfo();
                return _token;
            }
        }

        /// <summary>
        /// Scans every configured location in order and asserts each one's providers, even after a
        /// match. The first location with a value wins through SetTokenInfo. A later location with
        /// a value is ignored unless either one is Exclusive, which throws. Example: if a
        /// non-exclusive cookie and a header are both present, the cookie's token is kept; if
        /// either is exclusive, the request fails.
        /// </summary>
        protected virtual void EnsureTokenInfo()
        {
            if (!string.IsNullOrEmpty(_token) && _tokenLocation != null)
            {
                return;
            }
            _token = null;
            string value = null;

            foreach (TokenLocation location in Configuration.TokenLocations)
            {
                AssertLocation(location);
                value = GetTokenValue(location);
                if (!string.IsNullOrEmpty(value))
                {
                    if (_tokenLocation == null)
                    {
                        SetTokenInfo(location, value);
                    }
                    else if (_tokenLocation.Exclusive || location.Exclusive)
                    {
                        throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "Token location {0} is marked as exclusive, but was found in the same request as {1}", _tokenLocation.Name, location.Name));
                    }
                }

            }
        }

        /// <summary>
        /// Rejects the token when any of the location's prohibited locations also carries a value,
        /// or when the request URL fails its URL filters. The fields are set only after every check
        /// passes, so a throw leaves them as they were.
        /// </summary>
        protected virtual void SetTokenInfo(TokenLocation tokenLocation, string value)
        {
            foreach (TokenLocation prohibitedTokenLocation in tokenLocation.ProhibitedTokenLocations)
            {
                if (!string.IsNullOrEmpty(GetTokenValue(prohibitedTokenLocation)))
                {
                    throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "The presence of token '{0}' is prohibited when using token '{1}'", prohibitedTokenLocation.Name, tokenLocation.Name));
                }
            }

            // The full URL, query string included, is tested, and unanchored patterns match
            // anywhere in it. A BlockUrlsThatMatch hit rejects even a URL that
            // OnlyAllowUrlsThatMatch accepts.
            string url = HttpContext.Current.Request.Url.ToString();
            bool hasValidatorError =  !string.IsNullOrEmpty(tokenLocation.OnlyAllowUrlsThatMatch) && !Regex.IsMatch(url, tokenLocation.OnlyAllowUrlsThatMatch);
            hasValidatorError |= !string.IsNullOrEmpty(tokenLocation.BlockUrlsThatMatch) && Regex.IsMatch(url, tokenLocation.BlockUrlsThatMatch);
            if (hasValidatorError)
            {
                throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "Token '{0}' prohibits the use of the requested URL", tokenLocation.Name));
            }
            _token = value;
            _tokenLocation = tokenLocation;
        }

        protected virtual void AssertLocation(TokenLocation location)
        {
            if (location != null)
            {
                AssertProvider(location.AuthenticationProvider, location);
                AssertProvider(location.AuthorizationProvider, location);
            }
        }

        /// <summary>
        /// Returns its argument, so a name can be checked inline in the FirstString calls. With no
        /// location, RestrictsUrls is false, so a mock name fails unless the request is local.
        /// </summary>
        protected virtual string AssertProvider(string providerName)
        {
            AssertProvider(providerName, null);
            return providerName;
        }

        protected virtual void AssertProvider(string providerName, TokenLocation location)
        {
            // Only a request made on this host is spared; behind a proxy on this host every request
            // comes from 127.0.0.1, so one that a proxy forwarded is checked like any other.
            HttpRequest request = HttpContext.Current.Request;
            if (request.UserHostAddress == "127.0.0.1" && request.Headers["X-Forwarded-For"] == null && request.Headers["Forwarded"] == null)
            {
                return;
            }
            // The test is a lower-cased substring match, so any provider type name containing
            // "mock" in any case, such as one in the Mock namespace, needs its token location to
            // set a URL filter.
            if (providerName != null && providerName.ToLower().Contains("mock") && !RestrictsUrls(location))
            {
                throw new ConfigurationErrorsException(String.Format(CultureInfo.InvariantCulture, "You must use BlockUrlsThatMatch and/or OnlyAllowUrlsThatMatch when using a mock provider ({0})", providerName));
            }
        }

        protected virtual bool RestrictsUrls(TokenLocation location)
        {
            return location != null && (!string.IsNullOrEmpty(location.BlockUrlsThatMatch) || !string.IsNullOrEmpty(location.OnlyAllowUrlsThatMatch));
        }

        /// <summary>
        /// Returns null when the named value is absent from the chosen source; an unknown location
        /// type throws NotSupportedException.
        /// </summary>
        protected virtual string GetTokenValue(TokenLocation tokenLocation)
        {
            HttpContext ctx = HttpContext.Current;
            switch (tokenLocation.Location)
            {
                case LocationType.Cookie:
                    return ctx.Request.Cookies[tokenLocation.Name] != null ? ctx.Request.Cookies[tokenLocation.Name].Value : null;
                case LocationType.Header:
                    return ctx.Request.Headers[tokenLocation.Name];
                case LocationType.QueryString:
                    return ctx.Request.QueryString[tokenLocation.Name];
                case LocationType.PostData:
                    return ctx.Request.Form[tokenLocation.Name];
                case LocationType.SoapHeader:
                    return SoapHeaders[tokenLocation.Name];
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Token location not understood: {0}", tokenLocation.Location.ToString()));
            }
        }

        /// <summary>
        /// Authenticates the HTTP request, setting the current authenticated principal. The token
        /// is looked up in the configured token locations. To set the token manually, instead use
        /// the AuthenticateRequest(string token) overload.
        /// </summary>
        public void AuthenticateRequest()
        {
            AuthenticateRequest(Token);
        }

        /// <summary>
        /// Returns the first non-null, non-empty argument, or null if there is none. Example: ("",
        /// null, "X") gives "X".
        /// </summary>
        private static string FirstString(params string[] strings)
        {
            foreach (string s in strings)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    return s;
                }
            }
            return null;
        }
        protected virtual string AuthenticationProviderName
        {
            get
            {
                // Precedence is token location, then configuration, then the built-in default. All
                // three arguments are evaluated first, so the configured and default names are
                // asserted even when the location supplies its own.
                return FirstString(TokenLocation.AuthenticationProvider, AssertProvider(Configuration.AuthenticationProvider), AssertProvider(DefaultAuthenticationProvider));
            }
        }

        protected virtual string AuthorizationProviderName
        {
            get
            {
                return FirstString(TokenLocation.AuthorizationProvider, AssertProvider(Configuration.AuthorizationProvider), AssertProvider(DefaultAuthorizationProvider));
            }
        }

        protected virtual string PreferenceProviderName
        {
            get
            {
                // There is no built-in default here, so the result can be null, which means no
                // preference provider.
                return FirstString(TokenLocation.PreferenceProvider, Configuration.PreferenceProvider);
            }
        }

        /// <summary>
        /// Authenticates the HTTP request, setting the current authenticated principal
        /// </summary>
        /// <param name="token">The token to use for authenticating the request</param>
        public virtual void AuthenticateRequest(string token)
        {
            // A missing token is fatal only when configuration says so. Otherwise authentication
            // continues with an empty token, which a provider such as the permissive mock still
            // accepts.
            if (string.IsNullOrEmpty(token) && Configuration.ThrowOnFailedAuthentication)
            {
                throw new TFSecurityException("No security token found");
            }
            ITFPrincipal principal = CreatePrincipal(token ?? string.Empty);
            ITFIdentity identity = principal.Identity;
            // Filled only when absent. A principal from the cache may have had its preference
            // provider cleared by GetCache, so it gets a fresh one here.
            if (principal.Identity.PreferenceProvider == null)
            {
                principal.Identity.PreferenceProvider = CreatePreferenceProvider(identity);
            }

            // The verified ID is expected in HttpContext.Items under this key, placed there
            // earlier in the request.
            string verifiedThomletId = HttpContext.Current.Items["VerifiedThomletId"] as string;
            // Only URLs matching VerifyThomletIdForUrls need a verified ID that the principal is
            // entitled to; other URLs skip the check.
            if (!string.IsNullOrEmpty(Configuration.VerifyThomletIdForUrls) && Regex.IsMatch(HttpContext.Current.Request.Url.ToString(), Configuration.VerifyThomletIdForUrls))
            {
                if (string.IsNullOrEmpty(verifiedThomletId))
                {
                    throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "Could not verify Thomlet ID"));
                }
                if (!principal.IsEntitledToThomlet(verifiedThomletId))
                {
                    throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "Not entitled to Thomlet {0}", verifiedThomletId));
                }
            }

            // The principal is installed only after every check has passed, so any exception
            // leaves the previous principal in place.
            Thread.CurrentPrincipal = principal;
            if (HttpContext.Current != null)
                HttpContext.Current.User = principal;
        }

        [SuppressMessage("System.Web", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.op_Add(System.DateTime,System.TimeSpan)", Justification = "Really doesn't matter")]
        private void SetCache(string key, object value, TimeSpan ttl)
        {
            // Expiry is an absolute local time, now plus ttl. With the cache disabled, nothing is
            // stored.
            if (SessionCacheInfo.Enabled)
            {
                SessionCacheInfo.Provider.SetItem(key, value, DateTime.Now + ttl);
            }
        }

        /// <summary>
        /// When preferences are not to be cached, the preference provider is cleared on the
        /// returned identity, whether the value is a principal or an identity, so
        /// AuthenticateRequest builds a new one.
        /// </summary>
        private object GetCache(string key)
        {
            object val = null;
            if (SessionCacheInfo.Enabled)
            {
                val = SessionCacheInfo.Provider.GetItem(key);
                if (!SessionCacheInfo.CachePreferences)
                {
                    ITFPrincipal principal = val as ITFPrincipal;
                    ITFIdentity identity = principal != null ? principal.Identity : (val as ITFIdentity);
                    if(identity != null) {
                        identity.PreferenceProvider = null;
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// The authentication provider's TTL is used only for an authenticated identity when
        /// Timeout is 0; otherwise Timeout counts as seconds. Example: Timeout 1800 gives 30
        /// minutes, and Timeout 0 with the permissive mock gives 365 days. Timeout 0 with an
        /// unauthenticated identity gives a zero span, which means an expiry of now.
        /// </summary>
        private TimeSpan GetTtl(ITFIdentity identity)
        {
            return (identity != null && true == identity.IsAuthenticated && 0 == SessionCacheInfo.Timeout) ? AuthenticationProvider.GetTtl(identity) : new TimeSpan(0, 0, SessionCacheInfo.Timeout);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Assuming underlying function properly checks argument and returns a value")]
        [SuppressMessage("System.Web", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.op_Add(System.DateTime,System.TimeSpan)", Justification = "Really doesn't matter")]
        protected virtual ITFIdentity CreateIdentity(string token)
        {
            try
            {
                ITFIdentity ret = AuthenticationProvider.CreateIdentity(token);
                // Only TFIdentity and its subclasses get caches, so a decorator identity is
                // returned without them. Caches the provider already set are kept.
                if (ret is TFIdentity)
                {
                    TFIdentity identity = (TFIdentity)ret;
                    identity.SessionCache = identity.SessionCache??new CacheDecorator(SessionCacheInfo.Provider, token, DateTime.Now + GetTtl(ret));
                    // The session cache expires with the session, as GetTtl decides. The user
                    // cache, built with SubId, gets DateTime.MaxValue as its expiry.
                    identity.UserCache = identity.UserCache ?? new CacheDecorator(SessionCacheInfo.Provider, ret.SubId, DateTime.MaxValue);
                }
                return ret;
            }
            catch (Exception e)
            {
                // Any failure, including cache setup, surfaces as TFSecurityException naming the
                // token and the authentication provider.
                throw new TFSecurityException(
                    String.Format(Resources.Culture, Resources.ExceptionCreatingIdentity, token, AuthenticationProviderName),
                    e);
            }
        }

        [SuppressMessage("System.Web", "CA1305:SpecifyIFormatProvider", MessageId = "System.DateTime.op_Add(System.DateTime,System.TimeSpan)", Justification = "Really doesn't matter")]
        protected virtual ITFPrincipal CreatePrincipal(string token)
        {
            // A cache hit is returned as is, without consulting either provider.
            ITFPrincipal ret = GetCache(PrincipalCacheKeyPrefix + token) as ITFPrincipal;
            if (ret != null)
            {
                return ret;
            }

            try
            {
                ret = AuthorizationProvider.CreatePrincipal(CreateIdentity(token));
            }
            catch (Exception e)
            {
                throw new TFSecurityException(
                    String.Format(Resources.Culture, Resources.ExceptionCreatingPrincipal, token, AuthorizationProviderName),
                    e);
            }

            var ttl = GetTtl(ret.Identity);
            string subId = ret.Identity.SubId;
            // For a real subject ID (anything but null, empty, "0" or "-1"), only the latest
            // token's principal stays cached. Example: subject 42 signs in with token A, then with
            // token B. The entry for A is removed, and last_token_for_42 now holds B.
            if (subId != null && subId.Length > 0 && subId != "0" && subId != "-1")
            {
                const string key = "last_token_for_{0}";
                string oldsession = GetCache(String.Format(CultureInfo.InvariantCulture, key, subId)) as string;
                if(!string.IsNullOrEmpty(oldsession))
                    SessionCacheInfo.Provider.RemoveItem(PrincipalCacheKeyPrefix + oldsession);
                // The token mapping outlives the principal entry by ten minutes, so it is still
                // present when that entry expires.
                SetCache(String.Format(CultureInfo.InvariantCulture, key, subId), token, ttl.Add(new TimeSpan(0,10,0)));
            }

            SetCache(PrincipalCacheKeyPrefix + token, ret, ttl);

            return ret;
        }

        protected virtual IAuthorizationProvider CreateAuthorizationProvider(string providerName)
        {
            return ProviderHelper.CreateAuthorizationProvider(providerName);
        }

        protected virtual IAuthenticationProvider CreateAuthenticationProvider(string providerName)
        {
            return ProviderHelper.CreateAuthenticationProvider(providerName);
        }

        /// <summary>
        /// Builds the named preference provider and passes the identity to its constructor. If the
        /// type cannot be loaded, the identity's own default is used, which is null for a plain
        /// TFIdentity. Other failures, such as a missing assembly or constructor, propagate.
        /// </summary>
        protected virtual IPreferenceProvider CreatePreferenceProvider(ITFIdentity identity)
        {
            try
            {
                string provider = PreferenceProviderName;
                return !string.IsNullOrEmpty(provider) 
                    ? ((IPreferenceProvider)Activator.CreateInstance(Type.GetType(provider, true), identity)) 
                    : null;
            }
            catch (TypeLoadException)
            {
                return identity.CreateDefaultPreferenceProvider();
            }
        }
    }
}
