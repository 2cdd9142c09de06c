/*
 * Reads and sets the KDPrincipal through Thread.CurrentPrincipal, which applies to the calling
 * thread. Reading returns null when the current principal is not a KDPrincipal.
 */
using System.Threading;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using ServiceStack.CacheAccess;

namespace Kingdee.BOS.ServiceInterface
{
    public static class ThreadExt
    {
        public static KDPrincipal GetKDPrincipal(this Thread thread)
        {
            return Thread.CurrentPrincipal as KDPrincipal;
        }

        public static void SetKDPrincipal(this Thread thread,KDPrincipal principal)
        {
            Thread.CurrentPrincipal = principal;
        }
    }
}
