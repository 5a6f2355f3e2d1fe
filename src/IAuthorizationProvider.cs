/*
 * Contract that turns an authenticated identity into its authorizing principal.
 */
namespace Minerex.Financial.Framework.Security
{

    public interface IAuthorizationProvider
    {
        ITFPrincipal CreatePrincipal(ITFIdentity identity);

        string ProviderName { get; }
    }

}
