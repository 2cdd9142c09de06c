/*
 * A principal that wraps a KDIdentity and sets IsAuthenticated to true on the passed identity
 * object itself.
 */
using System.Security.Principal;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceHost;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceInterface;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.ServiceInterface
{
    public class KDPrincipal : IPrincipal
    {
        public KDPrincipal(KDIdentity id)
        {
            id.IsAuthenticated = true;
            this.Identity = id;
        }

        public IIdentity Identity { get; private set; }

        public bool IsInRole(string role)
        {
            // Every role check succeeds, whatever role is asked for.
            return true;
        }
    }
}
