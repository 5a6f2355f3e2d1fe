/*
 * Holds one cache's settings, read from the enabled, cachePreferences, timeout and provider XML
 * attributes, and lazily builds the cache provider that the settings name.
 */
using System.Xml.Serialization;
using System;

namespace Minerex.Financial.Framework.Security.Configuration
{
    public class CacheInfo
    {
        private int _timeout;
        private string _providerName;
        private Minerex.Financial.Framework.Security.Caching.ICacheProvider _provider;

        /// <summary>
        /// Starts as true, so caching stays on when the enabled attribute is missing; XmlSerializer
        /// calls the setter only when the attribute is present.
        /// </summary>
        private bool _enabled = true;
        [XmlAttribute("enabled")]
        public bool Enabled {
            get { return _enabled; }
            set { _enabled = value; }
        }

        private bool _cachePreferences = true;
        [XmlAttribute("cachePreferences")]
        public bool CachePreferences {
            get { return _cachePreferences; }
            set { _cachePreferences = value; }
        }

        [XmlAttribute("timeout")]
        public int Timeout {
            get { return _timeout; }
            set { _timeout = value; }
        }

        [XmlAttribute("provider")]
        public string ProviderName {
            get { return _providerName; }
            set { _providerName = value; }
        }

        [XmlIgnore]
        public Minerex.Financial.Framework.Security.Caching.ICacheProvider Provider {
            get {
                // The provider is built on first read and then reused, so a later change to
                // ProviderName has no effect unless Provider is first set to null. A null or empty
                // name selects AspCacheProvider. Any other name is resolved with Type.GetType and
                // created through its parameterless constructor.
                if (_provider == null) {
                    if (string.IsNullOrEmpty(ProviderName)) {
                        _provider = new Security.Caching.AspCacheProvider();
                    } else {
                        _provider = (Minerex.Financial.Framework.Security.Caching.ICacheProvider) Activator.CreateInstance(Type.GetType(ProviderName));
                    }
                }
                return _provider; 
            }
            set { _provider = value; }
        }
    }
}
