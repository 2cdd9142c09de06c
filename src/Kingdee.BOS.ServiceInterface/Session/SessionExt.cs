/*
 * Extension methods that store and read the app context, the user identity and a
 * FormServiceController in an ISession under fixed string keys.
 */
using System;
using ServiceStack.CacheAccess;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Log;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.ServiceInterface
{
    public static class SessionExt
    {
        /// <summary>
        /// These keys are public static fields, so changing one at runtime changes where all later
        /// reads and writes go.
        /// </summary>
        public static string ContextSessionKey = "K3CloudAppContext";

        public static string UserIdentityKey = "K3CloudUserIdentity";

        public static string FormServiceControllerSessionKey = "ServiceInterfaceFormServiceController";

        public static Kingdee.BOS.Context GetAppContext(this ISession sn)
        {
            return sn.Get<Kingdee.BOS.Context>(ContextSessionKey);
        }

        public static void SetAppContext(this ISession sn,Kingdee.BOS.Context ctx)
        {
            sn.Set(ContextSessionKey, ctx);
        }

        public static KDIdentity GetUserIdentity(this ISession sn)
        {
            return sn.Get<KDIdentity>(UserIdentityKey);
        }

        public static void SetUserIdentity(this ISession sn,KDIdentity id)
        {
            sn.Set(UserIdentityKey, id);
        }

        public static FormServiceController GetOrAddFormServiceController(
            this ISession sn,
            Func<FormServiceController> ctr)
        {
            return sn.GetOrAdd(FormServiceControllerSessionKey, ctr);
        }

        /// <summary>
        /// Reads the key and, only when the value is null, builds one with the factory and stores
        /// it. With a null factory the default of T is stored, so the next call misses again.
        /// </summary>
        public static T GetOrAdd<T>(
            this ISession sn, string key,Func<T> ctr)
        {
            T v = sn.Get<T>(key);
            if (v == null) {
                v = ctr == null ? default(T) : ctr();
                sn.Set<T>(key, v);
            }
            return v;
        }

    }
}
