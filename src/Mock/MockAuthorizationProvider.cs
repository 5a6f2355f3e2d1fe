/*
 * Stands in for real authorization by wrapping any identity in a base TFPrincipal, whose role list
 * starts empty and which entitles every Thomlet. A null identity makes TFPrincipal throw
 * ArgumentNullException.
 */
using System;
using System.Xml.Serialization;

namespace Minerex.Financial.Framework.Security.Mock
{
    [Serializable]
    public class MockAuthorizationProvider : IAuthorizationProvider
    {
        private const string PROVIDER_NAME = "Mock Provider";
        #region IAuthorizationProvider Members
        public virtual string ProviderName
        {
            get { return PROVIDER_NAME; }
        }

        public virtual ITFPrincipal CreatePrincipal(ITFIdentity identity)
        {
            return new TFPrincipal(identity);
        }

        #endregion
    }
}
