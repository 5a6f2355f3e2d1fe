namespace Minerex.Financial.Framework.Security.CoreInterfaces
{
    /// <summary>
    /// Core contract of an identity, shared by ITFIdentity and the identity decorators.
    /// </summary>
    public interface ITFIdentityCore
    {
    }
}
