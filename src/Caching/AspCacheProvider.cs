/*
 * Stores, reads and removes entries in the ASP.NET application cache, reached through
 * HttpContext.Current, so every call needs an active HTTP request.
 */
namespace Minerex.Financial.Framework.Security.Caching
{
    using System;
    using System.Web;
    using System.Web.Caching;

    [Serializable]
    public class AspCacheProvider : ICacheProvider
    {
        #region ICacheProvider Members

        public void SetItem(string key, object val, DateTime expiration)
        {
            // The expiration is absolute; sliding expiration is off, so reading an entry never
            // extends its lifetime.
            HttpContext.Current.Cache.Insert(key, val, null, expiration, Cache.NoSlidingExpiration);
        }

        public void SetItem(string key,object val)
        {
            // Inserted without any expiration argument.
            HttpContext.Current.Cache.Insert(key, val);
        }

        public object GetItem(string key)
        {
            return HttpContext.Current.Cache[key];
        }

        public void RemoveItem(string key)
        {
            HttpContext.Current.Cache.Remove(key);
        }
        #endregion
    }
}
