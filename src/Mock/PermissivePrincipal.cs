/*
 * A principal that answers true to every role check, including a null role.
 */
namespace Minerex.Financial.Framework.Security.Mock
{
    public class PermissivePrincipal : TFPrincipal
    {
        public PermissivePrincipal(ITFIdentity identity)
            : base(identity)
        { }

        public override bool IsInRole(string role)
        {
            return true;
        }
    }
}
