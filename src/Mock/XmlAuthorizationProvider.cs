/*
 * Builds a principal whose roles come from an XML document held by XmlAuthenticationProvider. The
 * user element is looked up by the identity's token, and a missing element raises
 * SecurityException.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Security;
using System.Xml;

namespace Minerex.Financial.Framework.Security.Mock
{
    public class XmlAuthorizationProvider : IAuthorizationProvider
    {
        #region IAuthorizationProvider Members

        public string ProviderName
        {
            get { return "Mock, XML-based authorization provider"; }
        }

        public ITFPrincipal CreatePrincipal(ITFIdentity identity)
        {
            TFPrincipal principal = new TFPrincipal(identity);

            XmlNode session = XmlAuthenticationProvider.GetUserElement(identity.Token);
            if (session == null)
                throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "no session found with token = '{0}'", identity.Token));

            StringCollection roles = new StringCollection();
            // Every mu:Role descendant contributes its name attribute, so each one must carry that
            // attribute; the mu prefix resolves through the provider's namespace manager.
            foreach (XmlNode role in session.SelectNodes(".//mu:Role", XmlAuthenticationProvider.NamespaceManager))
                roles.Add(role.Attributes["name"].Value);
            principal.Roles = roles;

            return principal;
        }

        #endregion
    }
}
