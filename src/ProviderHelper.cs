/*
 * Turns a type name from configuration into an authentication or authorization provider instance
 * by reflection. Both factories work the same way: the name must be non-empty, the type is
 * resolved with throwOnError set, built through its parameterless constructor, and cast to the
 * requested interface.
 */
using System;
using Minerex.Financial.Framework.Security.Properties;


namespace Minerex.Financial.Framework.Security
{
    public sealed class ProviderHelper
    {
        /// <summary>
        /// Private constructor, because the class only offers static factories.
        /// </summary>
        private ProviderHelper() { }

        public static IAuthenticationProvider CreateAuthenticationProvider(string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
            {
                throw new ArgumentNullException("providerName");
            }
            try
            {
                // The name must be assembly-qualified, as in TFSecurityProvider's defaults, unless
                // the type lives in the calling assembly or mscorlib.
                Type classImplementing = Type.GetType(providerName, true);
                return (IAuthenticationProvider) Activator.CreateInstance(classImplementing);
            }
            catch (TypeLoadException tle)
            {
                throw new ArgumentException(
                    String.Format(Resources.Culture, Resources.ExceptionCreatingAuthenticationProvider, providerName), tle);
            }
            catch (Exception e)
            {
                // Any other failure, such as a missing assembly, a missing parameterless
                // constructor or a type that does not implement the interface, is wrapped in
                // TFSecurityException.
                throw new TFSecurityException(
                    String.Format(Resources.Culture, Resources.ExceptionCreatingAuthenticationProvider, providerName), e);
            }
        }

        public static IAuthorizationProvider CreateAuthorizationProvider(string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
            {
                throw new ArgumentNullException("providerName");
            }
            try
            {
                Type classImplementing = Type.GetType(providerName, true);
                return (IAuthorizationProvider) Activator.CreateInstance(classImplementing);
            }
            catch (TypeLoadException tle)
            {
                throw new ArgumentException(
                    String.Format(Resources.Culture, Resources.ExceptionCreatingAuthorizationProvider, providerName), tle);
            }
            catch (Exception e)
            {
                throw new TFSecurityException(
                    String.Format(Resources.Culture, Resources.ExceptionCreatingAuthorizationProvider, providerName), e);
            }
        }
    }
}
