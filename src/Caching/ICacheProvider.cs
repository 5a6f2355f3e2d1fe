/*
 * Contract for a keyed object cache: store with or without an expiration, fetch, and remove.
 */
namespace Minerex.Financial.Framework.Security.Caching
{
    using System;

    public interface ICacheProvider
    {
        void SetItem(string key, object val, DateTime expiration);

        void SetItem(string key, object val);

        void RemoveItem(string key);

        object GetItem(string key);
    }
}
