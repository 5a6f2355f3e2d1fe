/*
 * Keeps cache entries in the current user's ASP.NET session, wrapping each value together with its
 * expiration time so expiry is checked only when the entry is read. SetItem with a null value or a
 * past expiration removes the key instead of storing it, and the two-argument SetItem uses
 * DateTime.MaxValue, which never expires. GetItem returns null for a missing or expired entry and
 * deletes expired ones. Every member reaches the session through a property that throws when the
 * request has no session.
 */
namespace Minerex.Financial.Framework.Security.Caching
{
    using System;
    using System.Web;
    using System.Web.SessionState;

    [Serializable]
    public class SessionStateCachingProvider: ICacheProvider
    {
        [Serializable]
        class CachedValue
        {
            public object Val;
            public DateTime Expiration;
            public CachedValue(object val, DateTime expiration)
            {
                this.Val = val;
                this.Expiration = expiration;
            }
        }
        #region ICacheProvider Members

        public void SetItem(string key, object val, DateTime expiration) {
            //Don't cache null entries
            if (val == null || expiration.CompareTo(DateTime.Now) < 0)
            {
                RemoveItem(key);
                return;
            }

            Session.Add(key, new CachedValue(val,expiration));
        }

        public void RemoveItem(string key)
        {
            Session.Remove(key);
        }

        public void SetItem(string key, object val)
        {
            SetItem(key, val, DateTime.MaxValue);
        }

        #endregion

        private static HttpSessionState Session {
            get {
                if (HttpContext.Current.Session == null) {
                    throw new InvalidOperationException("SessionStateCachingProvider could not access state. "
                        + "This is probably because TFSecurityModule is being used instead of TFPostStateSecurityModule.");
                }
                return HttpContext.Current.Session;
            }
        }

        #region Public GetItem method
        /// <summary>
        /// Gets the item from the session
        /// </summary>
        /// <param name="key"> cache key </param>
        /// <returns>Object assigned to the key</returns>
        public object GetItem(string key) {
            // A session value under this key that is not a CachedValue becomes null here and reads
            // as a miss.
            CachedValue cVal = Session[key] as CachedValue;
            if (cVal != null) {
                if (cVal.Expiration.CompareTo(DateTime.Now) < 0) {
                    // Passing null sends the call down SetItem's removal branch, so the stale
                    // entry is deleted before null is returned.
                    SetItem(key, null, cVal.Expiration); //null objects get removed
                } else {
                        return cVal.Val;
                }
            }
            return null;
        }
        #endregion
    }
}
