/*
 * Turns the security configuration section into an ISecurityConfig in two steps. Create first
 * validates the section's XML against a schema embedded as a manifest resource, then deserializes
 * the same XML into SecurityConfig. Because validation comes first, schema errors surface as a
 * ConfigurationErrorsException that points at the section node, not as serializer failures. Both
 * steps work from the node's OuterXml text rather than from the node itself.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using Minerex.Financial.Framework.Security.Configuration;
using Minerex.Financial.Framework.Security.Properties;

namespace Minerex.Financial.Framework.Security.Configuration
{
    /// <summary>
    /// A configuration section handler<p />
    /// sectionName Minerex.Financial.Framework.Security<br />
    /// type Minerex.Financial.Framework.Security.Configuration.SecuritySectionHandler
    /// </summary>
    public class SecuritySectionHandler : ISecuritySectionHandler
    {
        /// <summary>
        /// The resource is looked up in the namespace and assembly of the handler's runtime type,
        /// so a subclass in another namespace or assembly must carry its own copy of the schema.
        /// </summary>
        private const String                XSD_FILE_NAME           = "Configuration.xsd";

        //-------------------------------------------------------------------------
        public virtual object Create(object parent, object configContext, XmlNode section)
        {
            ValidateXmlSection(section);
            return ParseXmlSection(section);
        }

        //-------------------------------------------------------------------------
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Schema already validated as not NULL")]
        protected virtual void ValidateXmlSection(IXPathNavigable xml)
        {
            XmlNode nav = (XmlNode) xml;
            try
            {
                // validate the XML
                XmlReaderSettings settings = new XmlReaderSettings();
                // Auto conformance accepts the section as either a fragment or a document. No
                // ValidationEventHandler is attached, so the first schema violation throws
                // XmlSchemaValidationException.
                settings.ConformanceLevel  = ConformanceLevel.Auto;
                settings.ValidationType    = ValidationType.Schema;
                // Schemas.Add reads the whole schema, so its reader can be disposed as soon as the
                // call returns.
                using (XmlReader schema = this.GetXsdFromResource())
                {
                    settings.Schemas.Add(null, schema);
                }
                XmlReader xmlReader = XmlReader.Create(new StringReader(nav.OuterXml), settings);
                // Reading to the end is what drives validation; the nodes themselves are not used.
                while (xmlReader.Read())
                {}
            }
            catch (XmlException e)
            {
                throw new ConfigurationErrorsException(String.Format(Resources.Culture, Resources.ExceptionValidatingConfiguration, e.Message), e, nav);
            } 
            catch (XmlSchemaValidationException e)
            {
                throw new ConfigurationErrorsException(String.Format(Resources.Culture, Resources.ExceptionValidatingConfiguration, e.Message), e, nav);
            } 
        }


        //-------------------------------------------------------------------------
        protected virtual ISecurityConfig ParseXmlSection(XmlNode xml)
        {
            try 
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(SecurityConfig));
                // The XML's root element must match the XmlRoot name on SecurityConfig. A
                // mismatched root or a malformed value surfaces as InvalidOperationException,
                // which is rethrown as a configuration error.
                return (ISecurityConfig) deserializer.Deserialize(new StringReader(xml.OuterXml));
            } 
            catch (InvalidOperationException e)
            {
                throw new ConfigurationErrorsException(Resources.ExceptionDeserializingConfiguration, e);
            } 
        }
        
        //-------------------------------------------------------------------------
        private XmlReader GetXsdFromResource() 
        {
            String resourceName = null;
            XmlTextReader reader;
            // load the Xml schema definition used to validate our configuration
            // element
            try {
                Assembly currentAssm    = this.GetType().Assembly;
                Stream resourceStream   = currentAssm.GetManifestResourceStream(this.GetType(), XSD_FILE_NAME);
                reader                  = new XmlTextReader(resourceStream);
            } 
            catch (FileLoadException e)
            {
                // Every failure to load the schema becomes a ConfigurationErrorsException that
                // keeps the original exception as its inner exception.
                throw new ConfigurationErrorsException(String.Format(Resources.Culture, Resources.ExceptionLoadingConfigurationSchema, resourceName), e);
            }
            catch (FileNotFoundException e)
            {
                throw new ConfigurationErrorsException(String.Format(Resources.Culture, Resources.ExceptionLoadingConfigurationSchema, resourceName), e);
            }
            catch (Exception e) 
            {
                throw new ConfigurationErrorsException(String.Format(Resources.Culture, Resources.ExceptionLoadingConfigurationSchema, resourceName), e);
            }
            
            return reader;
        }


    }
}
