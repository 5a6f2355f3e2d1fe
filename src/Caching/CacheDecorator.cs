namespace Minerex.Financial.Framework.Security.Caching
{
    using System;

    ///<summary>
    /// Decorator for ICacheProvider-based cache mechanisms;
    ///Decorators this class allows you to add a consistent String to all caching Keys, 
    /// ensures a maximum Expiration/TimeOut value is applied for Expiration-Free SetItem calls.
    ///</summary>
    [Serializable]
    public class CacheDecorator : ICacheProvider {
        
        #region Fields

        /// <summary>
        /// Key prefix and default expiration are fixed at construction and used by every call.
        /// </summary>
        private ICacheProvider _implementation;
        private string _keyPrefix;
        /// <summary>
        /// Absolute time, not a duration, so every SetItem without an expiration gets the same
        /// deadline; once it passes, a session-backed provider drops those writes at once.
        /// </summary>
        private DateTime _defaultExpiration;
        #endregion

        #region Constructors
        ///<summary>
        /// Creates an instance of the CacheDecorator given an implementation provider of ICacheProvider,
        /// a default Key Prefix and an expiration
        ///</summary>
        ///<param name="implementation">Wrapped ICacheProvider</param>
        ///<param name="keyPrefix">Default String to be added to the begining of Key names</param>
        ///<param name="defaultExpiration">Default Expiration for keys when ommited</param>
        public CacheDecorator(ICacheProvider implementation, string keyPrefix, DateTime defaultExpiration) {
            _implementation = implementation;
            _keyPrefix = keyPrefix;
            _defaultExpiration = defaultExpiration;
        }
        #endregion
        #region ICacheProvider Members

        /// <summary>
        /// Decorates the incoming key before setting the cached item in the underlying provider
        /// </summary>
        public void SetItem(string key, object val, DateTime expiration)
        {
            // The prefix is joined as plain text, so prefix "u1" with key "2x" and prefix "u12"
            // with key "x" both give "u12x".
            _implementation.SetItem(_keyPrefix+key, val,expiration);
        }

        /// <summary>
        /// Sets the item in the cache with the default expiration as specified in the constructor, and 
        /// decorates the incoming key adding the default key prefix before setting the cached item in 
        /// the underlying provider
        /// </summary>
        public void SetItem(string key, object val)
        {
            _implementation.SetItem(_keyPrefix+key, val,_defaultExpiration);
        }

        /// <summary>
        /// Decorates the incomminhg key adding the default key prefix before getting the item assigned to the key in 
        /// the underlying provider
        /// </summary>
        public object GetItem(string key)
        {
            return _implementation.GetItem(_keyPrefix+key);
        }

        /// <summary>
        /// Decorates the incomminhg key adding the default key prefix before removing the item assigned to the key in 
        /// the underlying provider
        /// </summary>
        public void RemoveItem(string key)
        {
            _implementation.RemoveItem(_keyPrefix+key);
        }
        #endregion
    }
}
