/*
 * Wraps a concrete authentication provider, built through its parameterless constructor when the
 * decorator is created, and forwards each IAuthenticationProvider call to it except ProviderName.
 * Only Login and CreateIdentity(string) change the result: the identity they return goes to the
 * subclass's CreateIdentity(ITFIdentity) factory, and the decorator it builds gets that original
 * identity as its Source. The subclass can then override some identity properties while the rest
 * read through.
 */
using System;

namespace Minerex.Financial.Framework.Security
{
    public abstract class AuthenticationProviderDecorator<TBaseImplementation> : IAuthenticationProvider where TBaseImplementation:IAuthenticationProvider , new()
    {
        private IAuthenticationProvider _baseImplementation;

        public abstract string ProviderName
        {
            get;
        }

        protected abstract TFIdentityDecorator CreateIdentity(ITFIdentity source);

        public virtual ITFIdentity Login(string userName, string password)
        {
            return ManufactureIdentity(_baseImplementation.Login(userName, password));
        }

        public virtual bool Validate(ITFIdentity identity)
        {
            return _baseImplementation.Validate(identity);
        }

        public virtual bool Validate(string token)
        {
            return _baseImplementation.Validate(token);
        }

        public virtual ITFIdentity CreateIdentity(string token)
        {
            return ManufactureIdentity(_baseImplementation.CreateIdentity(token));
        }

        public virtual TimeSpan GetTtl(ITFIdentity identity)
        {
            return _baseImplementation.GetTtl(identity);
        }

        public virtual void Logout(ITFIdentity identity)
        {
            _baseImplementation.Logout(identity);
        }

        public virtual void Logout(string token)
        {
            _baseImplementation.Logout(token);
        }

        /// <summary>
        /// A null from the factory is returned as is; otherwise Source is set after construction,
        /// replacing whatever the factory passed in.
        /// </summary>
        private ITFIdentity ManufactureIdentity(ITFIdentity source)
        {
            TFIdentityDecorator identity = CreateIdentity(source);
            if (identity != null)
            {
                identity.Source = source;
            }
            return identity;
        }

        protected AuthenticationProviderDecorator()
        {
            _baseImplementation = new TBaseImplementation();
        }
    }
}
