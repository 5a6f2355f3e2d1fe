using System;

namespace Minerex.Financial.Framework.Security.Mock
{
    public class PermissiveAuthenticationProvider : IAuthenticationProvider
    {
        #region IAuthenticationProvider Members

        public string ProviderName { get { return "PermissiveAuthenticationProvider"; } }

        public ITFIdentity Login(string userName, string password)
        {
            // The user name doubles as display name, and the fixed non-empty token makes
            // IsAuthenticated true.
            return new TFIdentity(userName, userName, "0", "0", "token", ProviderName);
        }

        public bool Validate(ITFIdentity identity)
        {
            return true;
        }

        public bool Validate(string token)
        {
            return true;
        }

        public ITFIdentity CreateIdentity(string token)
        {
            // An empty token is replaced so the identity still carries a non-empty token and
            // counts as authenticated.
            if (string.IsNullOrEmpty(token))
                token = "No token given";

            return new TFIdentity("name", "displayName", "0", "0", token, ProviderName);
        }

        public TimeSpan GetTtl(ITFIdentity identity)
        {
            // Not TimeSpan.MaxValue: the caller adds the lifetime to DateTime.Now, which must stay representable
            return TimeSpan.FromDays(365);
        }

        public void Logout(ITFIdentity identity)
        {
            //Do nothing
        }

        public void Logout(string token)
        {
            //Do nothing
        }

        #endregion
    }
}
