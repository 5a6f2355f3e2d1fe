using System.Security;
using System.Security.Principal;
using System.Web;
using Minerex.Financial.Framework.Security.CoreInterfaces;

namespace Minerex.Financial.Framework.Security {
    public partial interface ITFIdentity : ITFIdentityCore, IIdentity {
    }
}
