namespace Minerex.Financial.Framework.Security.Configuration
{
    public interface ISecurityConfig
    {
        #region Properties

        /// <summary>
        /// Type name of the authentication provider to use, read from configuration.
        /// </summary>
        string AuthenticationProvider { get; }

        string AuthorizationProvider { get; }

        string PreferenceProvider { get; }

        UrlRedirect LoginRedirect { get; }

        UrlRedirect TrackingCodeRedirect { get; }

        /// <summary>
        /// Places searched for the session token; the array order may set the search order.
        /// </summary>
        TokenLocation[] TokenLocations { get; }

        CacheInfo SessionCacheInfo { get; }

        /// <summary>
        /// Whether a failed authentication throws instead of redirecting.
        /// </summary>
        bool ThrowOnFailedAuthentication { get; }

        /// <summary>
        /// Property from .config file to assing list of thomlet id.
        /// </summary>
        string VerifyThomletIdForUrls { get;}

        /// <summary>
        /// Property from .config file to assing list of Ignore Urls.
        /// </summary>
        string IgnoreUrls { get; }
        #endregion
    }
}
