namespace Minerex.Financial.Framework.Security.CoreInterfaces
{
    /// <summary>
    /// Core contract of a principal: the identity it stands for.
    /// </summary>
    public interface ITFPrincipalCore
    {
        #region Properties

        /// <summary>
        /// Gets the identity of the user represented by the principal
        /// </summary>
        ITFIdentityCore Identity { get; }
        #endregion
    }
}
