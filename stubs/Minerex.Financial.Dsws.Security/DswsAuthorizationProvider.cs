// Stand-in for the DSWS sign-in service: a plain authorization provider that lets the security
// framework's default authorization provider run where the real service can't be had.
using Minerex.Financial.Framework.Security;

namespace Minerex.Financial.Dsws.Security
{
    /// <summary>
    /// Gives each identity a principal with no roles.
    /// </summary>
    public class DswsAuthorizationProvider : IAuthorizationProvider
    {
        #region IAuthorizationProvider Members
        public string ProviderName
        {
            get { return "DSWS stand-in authorization provider"; }
        }

        public ITFPrincipal CreatePrincipal(ITFIdentity identity)
        {
            return new TFPrincipal(identity);
        }
        #endregion
    }
}
