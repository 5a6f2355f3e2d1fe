/*
 * Contract for authentication back ends: log a user in by name and password, check an identity or
 * token, rebuild an identity from a token, report its time to live and log out.
 */
namespace Minerex.Financial.Framework.Security
{
    using System;
    using System.Security;

    public interface IAuthenticationProvider
    {
        #region Properties
        string ProviderName { get; }
        #endregion

        #region Methods
        ITFIdentity Login(string userName, string password);

        bool Validate(ITFIdentity identity);

        bool Validate(string token);

        ITFIdentity CreateIdentity(string token);

        TimeSpan GetTtl(ITFIdentity identity);

        void Logout(ITFIdentity identity);

        void Logout(string token);
        #endregion
    }
}
