/*
 * Stands in for real authentication by encoding the user name in a token of the form
 * TOKEN-name-TOKEN. Login builds such a token from the user name and ignores the password.
 * CreateIdentity validates the token and strips the markers to recover the name. Logout does
 * nothing, so a token stays valid indefinitely.
 */
using System;
using System.Xml.Serialization;

namespace Minerex.Financial.Framework.Security.Mock
{
    public class MockAuthenticationProvider : IAuthenticationProvider
    {
        private const string PROVIDER_NAME = "Mock Provider";
#region IAuthenticationProvider Members
        public virtual string ProviderName
        {
            get { return PROVIDER_NAME; }
        }

        public virtual ITFIdentity CreateIdentity(string token)
        {
            if (token != null && token.Length > 0 && Validate(token))
            {
                return new TFIdentity(TokenToUser(token), TokenToUser(token), TokenToUser(token), TokenToUser(token), token, ProviderName);
            }

            // An invalid, null or empty token still yields an identity, but its four name fields
            // are null.
            return new TFIdentity(null, null, null, null, token, ProviderName);
        }

        public virtual ITFIdentity Login(string userName, string password)
        {
            return new TFIdentity(userName, userName, userName, userName, UserToToken(userName), this.ProviderName);
        }

        public virtual void Logout(string token)
        { }

        public virtual void Logout(ITFIdentity identity)
        { }

        public virtual bool Validate(string token)
        {
            return IsValidToken(token);
        }

        public virtual bool Validate(ITFIdentity identity)
        {
            return (identity != null && Validate(identity.Token));
        }

        private static string UserToToken(string userName)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "TOKEN-{0}-TOKEN", userName);
        }

        private static string TokenToUser(string token)
        {
            // Drops the six-character prefix and the six-character suffix. For example,
            // TOKEN-bob-TOKEN is 15 characters long, so Substring(6, 3) returns bob.
            return token.Substring(6, token.Length - 6 - 6);
        }

        private static bool IsValidToken(string token)
        {
            // The 12-character minimum keeps the two markers from overlapping, so TokenToUser
            // never receives a negative length. TOKEN--TOKEN passes and gives an empty user name.
            if (token != null && token.Length >= 12 && token.StartsWith("TOKEN-") && token.EndsWith("-TOKEN"))
            {
                return true;
            }
            else
                return false;
        }

        #endregion

        //-------------------------------------------------------------------------
        public TimeSpan GetTtl(ITFIdentity identity)
        {
            // A fixed one-day lifetime, whatever the identity.
            return new TimeSpan(1 /*day*/ , 0, 0, 0);
        }
    }

    public class MockAuthenticationProvider2 : MockAuthenticationProvider
    {
        public override string ProviderName
        {
            get { return "Mock Provider 2"; }
        }
    }
}
