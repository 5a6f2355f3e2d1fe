namespace Minerex.Financial.Framework.Security
{
    using System.Collections.Specialized;
    using System.Security.Principal;
    using Framework.Security.CoreInterfaces;

    /// <summary>
    /// Interface definition for authenticated Minerex Financial Principal instance
    /// Implementation to be provided by the authorization provider that is in charge of the principal.
    /// </summary>
    public interface ITFPrincipal : ITFPrincipalCore,IPrincipal
    {
        #region Properties

        /// <summary>
        /// Gets the strongly typed identity of the user represented by the current principal
        /// </summary>
        ITFIdentity Identity { get; }

        /// <summary>
        /// Gets the string-collection of roles the user belongs to.
        /// </summary>
        StringCollection Roles { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Call to determine if a Thomlet is authorized to be used by the user to whom the principal belongs
        /// </summary>
        /// <param name="thomletId">id of the thomlet to be checked</param>
        /// <returns>True if the user is authorized, false</returns>
        bool IsEntitledToThomlet(string thomletId);
        #endregion
    }
}
