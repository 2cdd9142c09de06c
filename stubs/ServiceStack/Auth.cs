// Replacement of ServiceStack v3, written for this project: sign-in by credentials and by Basic, through the
// registered IUserAuthRepository, and the auth session kept in the client's session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using ServiceStack.CacheAccess;
using ServiceStack.WebHost.Endpoints;

namespace ServiceStack.ServiceInterface.Auth
{
    public interface IAuthSession
    {
        string UserName { get; set; }

        bool IsAuthenticated { get; set; }
    }

    public class AuthUserSession : IAuthSession
    {
        public string UserName { get; set; }

        public bool IsAuthenticated { get; set; }
    }

    public interface IOAuthTokens
    {
    }

    public class UserOAuthProvider
    {
    }

    public class UserAuth
    {
        public int Id { get; set; }

        public string UserName { get; set; }
    }

    public interface IUserAuthRepository
    {
        UserAuth CreateUserAuth(UserAuth newUser, string password);
        UserAuth UpdateUserAuth(UserAuth existingUser, UserAuth newUser, string password);
        UserAuth GetUserAuthByUserName(string userNameOrEmail);
        bool TryAuthenticate(string userName, string password, bool passwordIsEncrypted, out UserAuth userAuth);
        bool TryAuthenticate(Dictionary<string, string> digestHeaders, string PrivateKey, int NonceTimeOut, string sequence, out UserAuth userAuth);
        void LoadUserAuth(IAuthSession session, IOAuthTokens tokens);
        UserAuth GetUserAuth(string userAuthId);
        void SaveUserAuth(IAuthSession authSession);
        void SaveUserAuth(UserAuth userAuth);
        List<UserOAuthProvider> GetUserOAuthProviders(string userAuthId);
        UserAuth GetUserAuth(IAuthSession authSession, IOAuthTokens tokens);
        string CreateOrMergeAuthSession(IAuthSession authSession, IOAuthTokens tokens);
    }

    public interface IAuthProvider
    {
        /// <summary>Its name in the route /auth/{provider}</summary>
        string Provider { get; }

        /// <summary>The user name and password the request carries for this provider, or null</summary>
        string[] GetCredentials(HttpRequest request);
    }

    /// <summary>Authorization: Basic base64(user:password)</summary>
    public class BasicAuthProvider : IAuthProvider
    {
        public string Provider
        {
            get { return "basic"; }
        }

        public string[] GetCredentials(HttpRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string userPass = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            int colon = userPass.IndexOf(':');
            return colon < 0 ? null : new[] { userPass.Substring(0, colon), userPass.Substring(colon + 1) };
        }
    }

    /// <summary>A JSON body {"UserName":…,"Password":…}</summary>
    public class CredentialsAuthProvider : IAuthProvider
    {
        public string Provider
        {
            get { return "credentials"; }
        }

        public string[] GetCredentials(HttpRequest request)
        {
            // Only a JSON body is read in this stub; ServiceStack also binds UserName and Password
            // from a form post or the query string.
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject json = body.Trim().Length == 0 ? new JObject() : JObject.Parse(body);
            return new[] { (string)json["UserName"], (string)json["Password"] };
        }
    }

    public class AuthFeature : IPlugin
    {
        /// <summary>
        /// This stub keeps the signed-in user in the client's ISession under this key; ServiceStack
        /// keeps the auth session in the cache client, under a key built from the session id.
        /// </summary>
        private const string AuthSessionKey = "ss-auth-session";

        private readonly Func<IAuthSession> sessionFactory;

        public AuthFeature(Func<IAuthSession> sessionFactory, IAuthProvider[] authProviders)
        {
            this.sessionFactory = sessionFactory;
            Providers = authProviders;
        }

        internal IAuthProvider[] Providers { get; private set; }

        /// <summary>Where a client that accepts text/html goes when it must sign in</summary>
        public string HtmlRedirect { get; set; }

        /// <summary>Adds the route /auth/{provider} of each provider</summary>
        public void Register(AppHostBase appHost)
        {
            // Only /auth/{provider} is added here; ServiceStack also serves /auth and signs users
            // out through /auth/logout.
            foreach (IAuthProvider provider in Providers)
            {
                IAuthProvider p = provider;
                appHost.Routes["/auth/" + p.Provider] = context => new
                {
                    UserName = SignIn(p, context).UserName,
                    SessionId = SessionFactory.GetSessionId(context)
                };
            }
        }

        /// <summary>Signs the client in with what the request carries for the provider; 401 when that fails</summary>
        internal IAuthSession SignIn(IAuthProvider provider, HttpContext context)
        {
            string[] credentials = provider.GetCredentials(context.Request);
            ISession session = AppHostBase.Resolve<ISessionFactory>().GetOrCreateSession();
            IAuthSession authSession = null;
            UserAuth userAuth;
            if (credentials != null && credentials.All(c => c != null)
                && AppHostBase.Resolve<IUserAuthRepository>().TryAuthenticate(credentials[0], credentials[1], false, out userAuth))
            {
                authSession = sessionFactory();
                authSession.UserName = userAuth.UserName;
                authSession.IsAuthenticated = true;
            }
            session.Set(AuthSessionKey, authSession);
            if (authSession == null)
                throw new HttpError(401, "Unauthorized", "Invalid UserName or Password");
            return authSession;
        }

        internal static bool IsAuthenticated(ISession session)
        {
            IAuthSession authSession = session.Get<IAuthSession>(AuthSessionKey);
            return authSession != null && authSession.IsAuthenticated;
        }
    }
}
