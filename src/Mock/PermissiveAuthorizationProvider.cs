namespace Minerex.Financial.Framework.Security.Mock
{
    public class PermissiveAuthorizationProvider : IAuthorizationProvider
    {
        #region IAuthorizationProvider Members

        public string ProviderName { get { return "PermissiveAuthorizarionProvider"; } }

        /// <summary>
        /// Wraps the identity as it is; no roles are looked up here.
        /// </summary>
        public ITFPrincipal CreatePrincipal(ITFIdentity identity)
        {
            return new PermissivePrincipal(identity);
        }

        #endregion
    }
}
