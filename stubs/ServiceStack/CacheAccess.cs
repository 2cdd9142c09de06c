// Replacement of ServiceStack v3, written for this project: the cache and the client sessions kept in it.
using System;
using System.Collections.Concurrent;
using System.Web;

namespace ServiceStack.CacheAccess
{
    public interface ICacheClient
    {
        T Get<T>(string key);

        void Set<T>(string key, T value);
    }

    public interface ISession
    {
        T Get<T>(string key);

        void Set<T>(string key, T value);
    }

    public interface ISessionFactory
    {
        ISession GetOrCreateSession();
    }

    /// <summary>One session per client, named by its ss-id cookie; its values are kept in the cache</summary>
    public class SessionFactory : ISessionFactory
    {
        private const string SessionIdKey = "ss-id";

        private readonly ICacheClient cacheClient;

        public SessionFactory(ICacheClient cacheClient)
        {
            this.cacheClient = cacheClient;
        }

        public ISession GetOrCreateSession()
        {
            return new CacheSession(cacheClient, GetSessionId(HttpContext.Current));
        }

        /// <summary>The request's ss-id; a new one, sent back as a cookie, for a client that has none</summary>
        internal static string GetSessionId(HttpContext context)
        {
            string id = context.Items[SessionIdKey] as string;
            if (id == null)
            {
                HttpCookie cookie = context.Request.Cookies[SessionIdKey];
                id = cookie != null && !string.IsNullOrEmpty(cookie.Value) ? cookie.Value : null;
                if (id == null)
                {
                    id = Guid.NewGuid().ToString("N");
                    context.Response.Cookies.Add(new HttpCookie(SessionIdKey, id) { HttpOnly = true, Path = "/" });
                }
                context.Items[SessionIdKey] = id;
            }
            return id;
        }

        private class CacheSession : ISession
        {
            private readonly ICacheClient cacheClient;
            private readonly string prefix;

            public CacheSession(ICacheClient cacheClient, string sessionId)
            {
                this.cacheClient = cacheClient;
                this.prefix = "sess:" + sessionId + ":";
            }

            public T Get<T>(string key)
            {
                return cacheClient.Get<T>(prefix + key);
            }

            public void Set<T>(string key, T value)
            {
                cacheClient.Set(prefix + key, value);
            }
        }
    }
}

namespace ServiceStack.CacheAccess.Providers
{
    /// <summary>
    /// Entries in this stub never expire and are never removed; ServiceStack's MemoryCacheClient
    /// also takes expiry times and removes keys.
    /// </summary>
    public class MemoryCacheClient : ICacheClient
    {
        private readonly ConcurrentDictionary<string, object> entries = new ConcurrentDictionary<string, object>();

        public T Get<T>(string key)
        {
            object value;
            return entries.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }

        public void Set<T>(string key, T value)
        {
            entries[key] = value;
        }
    }
}
