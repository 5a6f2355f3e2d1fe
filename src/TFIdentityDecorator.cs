/*
 * Base for identities that wrap another identity. Each interface member reads and writes through
 * to Source, so subclasses override only the virtual members they need to change: Token,
 * AuthenticationType, IsAuthenticated and Name. Writing through a decorator changes the wrapped
 * identity itself. AuthenticationProviderDecorator sets Source after building the decorator, which
 * is why the setter is internal and a parameterless constructor exists.
 */
using System.Net;
using System.Web;
using System.Web.Configuration;
using Minerex.Financial.Framework.Security.Caching;
using Minerex.Financial.Framework.Security.CoreInterfaces;

namespace Minerex.Financial.Framework.Security
{
    public abstract class TFIdentityDecorator : ITFIdentity , Minerex.Financial.Framework.Security.CoreInterfaces.ITFIdentityCore, System.Security.Principal.IIdentity
    {
        #region Member Vars
        private ITFIdentity _source;
        #endregion

        #region Construction
        protected TFIdentityDecorator(ITFIdentity source)
        {
            _source = source;
        }

        protected TFIdentityDecorator()
        {
        }
        #endregion

        #region ITFIdentity Interface

        /// <summary>
        /// If no source was ever given, the first read creates an empty TFIdentity, so members
        /// never see null. That identity has no token and therefore reports IsAuthenticated as
        /// false.
        /// </summary>
        public ITFIdentity Source
        {
            get
            {
                if (_source == null)
                {
                    _source = new TFIdentity();
                }

                return _source;
            }
            internal set { _source = value; }
        }

        public virtual string Token
        {
            get { return Source.Token; }
            set { Source.Token = value; }
        }

        public string SubId
        {
            get { return Source.SubId; }
            set { Source.SubId = value; }
        }

        public string DisplayName
        {
            get { return Source.DisplayName; }
            set { Source.DisplayName = value; }
        }

        public string FirmId
        {
            get { return Source.FirmId; }
            set { Source.FirmId = value; }
        }

        public string SeedUserSubId
        {
            get { return Source.SeedUserSubId; }
            set { Source.SeedUserSubId = value; }
        }

        /// <summary>
        /// SSO lookups and their per-system caching happen in the source.
        /// </summary>
        public NetworkCredential GetSsoCredentials(string systemName)
        {
            return Source.GetSsoCredentials(systemName);
        }

        public IPreferenceProvider PreferenceProvider
        {
            get { return Source.PreferenceProvider; }
            set { Source.PreferenceProvider = value; }
        }

        /// <summary>
        /// For a TFIdentity source this returns false, or throws when mustHandle is true and the
        /// target is non-null.
        /// </summary>
        public bool SetupClient(object target, bool mustHandle)
        {
            return Source.SetupClient(target, mustHandle);
        }

        public IPreferenceProvider CreateDefaultPreferenceProvider()
        {
            return Source.CreateDefaultPreferenceProvider();
        }
        #endregion ITFIdentity Interface

        #region IIdentity Interface

        public virtual string AuthenticationType
        {
            get { return Source.AuthenticationType; }
            set { Source.AuthenticationType = value; }
        }

        public virtual bool IsAuthenticated
        {
            get { return Source.IsAuthenticated; }
        }

        /// <summary>
        /// Name has no setter here, unlike TFIdentity, so it changes only through the source or an
        /// override.
        /// </summary>
        public virtual string Name
        {
            get { return Source.Name; }
        }
        #endregion IIdentity Interface
    }
}
