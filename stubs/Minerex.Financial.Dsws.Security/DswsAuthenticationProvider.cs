// Stand-in for the DSWS sign-in service: a plain in-memory provider that lets the security
// framework's default authentication provider run where the real service can't be had.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using Minerex.Financial.Framework.Security;

namespace Minerex.Financial.Dsws.Security
{
    /// <summary>
    /// Keeps in memory, shared by every instance, the sessions that its own Login opens.
    /// </summary>
    public class DswsAuthenticationProvider : IAuthenticationProvider
    {
        #region Fields
        private static readonly Dictionary<string, ITFIdentity> _sessions = new Dictionary<string, ITFIdentity>();
        #endregion

        #region IAuthenticationProvider Members
        public string ProviderName
        {
            get { return "DSWS stand-in authentication provider"; }
        }

        /// <summary>
        /// Opens a session under a new token.
        /// </summary>
        public ITFIdentity Login(string userName, string password)
        {
            string token = Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture);
            ITFIdentity identity = new TFIdentity(userName, userName, userName, userName, token, ProviderName);
            lock (_sessions)
            {
                _sessions[token] = identity;
            }
            return identity;
        }

        public bool Validate(ITFIdentity identity)
        {
            return identity != null && Validate(identity.Token);
        }

        /// <summary>
        /// Answers whether the session opened under the token is still open.
        /// </summary>
        public bool Validate(string token)
        {
            lock (_sessions)
            {
                return token != null && _sessions.ContainsKey(token);
            }
        }

        /// <summary>
        /// Returns the identity of the session opened under the token.
        /// </summary>
        /// <exception cref="SecurityException">when no open session has the token</exception>
        public ITFIdentity CreateIdentity(string token)
        {
            ITFIdentity identity;
            lock (_sessions)
            {
                if (token == null || !_sessions.TryGetValue(token, out identity))
                {
                    throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "no session found with token = '{0}'", token));
                }
            }
            return identity;
        }

        public TimeSpan GetTtl(ITFIdentity identity)
        {
            return new TimeSpan(1, 0, 0);
        }

        public void Logout(ITFIdentity identity)
        {
            if (identity != null)
            {
                Logout(identity.Token);
            }
        }

        public void Logout(string token)
        {
            lock (_sessions)
            {
                if (token != null)
                {
                    _sessions.Remove(token);
                }
            }
        }
        #endregion
    }
}
