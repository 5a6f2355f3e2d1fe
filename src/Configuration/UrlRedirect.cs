/*
 * Carries one redirect rule as four optional XML attributes. Each property stays null when its
 * attribute is absent, and nothing here reads or checks the values.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Minerex.Financial.Framework.Security.Configuration
{
    /// <summary>
    /// xml serializable url redirect class
    /// </summary>
    public class UrlRedirect
    {
        //-------------------------------------------------------------------------
        private string      _url                = null;
        private string      _targetParamName    = null;
        private string      _returnUrlFormat    = null;
        private string      _excludeUrls        = null;

        /// <summary>
        /// SecurityConfig binds this class to its LoginRedirect and TrackingCodeRedirect elements,
        /// which is where these attributes appear.
        /// </summary>
        [XmlAttribute("url")]
        public string Url {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Kept as one raw string; any splitting into separate URLs is left to the code that reads
        /// it.
        /// </summary>
        [XmlAttribute("excludeUrls")]
        public string ExcludeUrls {
            get { return _excludeUrls; }
            set { _excludeUrls = value; }
        }

        [XmlAttribute("targetParamName")]
        public string TargetParamName {
            get { return _targetParamName; }
            set { _targetParamName = value; }
        }

        [XmlAttribute("returnUrlFormat")]
        public string ReturnUrlFormat {
            get { return _returnUrlFormat; }
            set { _returnUrlFormat = value; }
        }

    }
}
