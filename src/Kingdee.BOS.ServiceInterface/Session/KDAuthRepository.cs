/*
 * Implements ServiceStack's user-auth repository by checking credentials through LoginHelper and
 * recording the outcome in the session and on the current thread. Only TryAuthenticate with a user
 * name and password, GetUserAuth by id and GetUserOAuthProviders do any work; the other members
 * throw NotImplementedException. On success the app context and identity are stored in the session
 * and a KDPrincipal is set on the thread. On failure all three are cleared.
 */
using System;
using System.Collections.Generic;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceInterface;
using System.Threading;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.ServiceInterface
{
    public class KDAuthRepository : IUserAuthRepository
    {
        public KDAuthRepository(SessionFactory snFactory) 
        {
            this.SessionFactory = snFactory;
        }

        public ISessionFactory SessionFactory { get; private set; }

        /// <summary>
        /// Each access calls GetOrCreateSession on the factory rather than holding on to a session
        /// object.
        /// </summary>
        public ISession Session
        {
            get {
                return SessionFactory.GetOrCreateSession();
            }
        }

        public UserAuth CreateUserAuth(UserAuth newUser, string password)
        {
            throw new NotImplementedException();
        }

        public UserAuth UpdateUserAuth(UserAuth existingUser, UserAuth newUser, string password)
        {
            throw new NotImplementedException();
        }

        public UserAuth GetUserAuthByUserName(string userNameOrEmail)
        {
            throw new NotImplementedException();
        }

        public bool TryAuthenticate(string userName, string password, bool passwordIsEncrypted, out UserAuth userAuth)
        {
            // The user name is parsed into a KDIdentity. When it carries no account id,
            // SIConfiguration.AccountId is used instead.
            KDIdentity id = new KDIdentity(userName);
            if (string.IsNullOrEmpty(id.AccountId)) {
                id.AccountId = Kingdee.BOS.ServiceInterface.SIConfiguration.AccountId;
            }

            // userAuth is filled before the login attempt, so it is set even when false is
            // returned. Next(1,100) gives an Id from 1 to 99.
            userAuth = new UserAuth
            {
                Id = new Random().Next(1,100),
                UserName = id.Name,
            };

            LoginResult result = LoginHelper.Login(id, password, passwordIsEncrypted);
            if (result.IsSuccessByAPI)
            {
                // The context is tagged with WebType.SS before it is stored in the session.
                result.Context.ServiceType = WebType.SS;
                Session.SetAppContext(result.Context);
                Session.SetUserIdentity(id);

                //此处用KDPrincipal来代替User,是为了实现服务的幂等性,即每次请求要携带用户信息
                Thread.CurrentThread.SetKDPrincipal(new KDPrincipal(id));
                return true;
            }
            else
            {
                // The whole LoginResult is serialized into the info log.
                Logger.Info("TryAuthenticate_failed", KDObjectConverter.SerializeObject(result));
                
                Session.SetUserIdentity(null); //clear session info
                Session.SetAppContext(null);

                Thread.CurrentThread.SetKDPrincipal(null);
                return false;
            }
        }

        public bool TryAuthenticate(Dictionary<string, string> digestHeaders, string PrivateKey, int NonceTimeOut, string sequence, out UserAuth userAuth)
        {
            throw new NotImplementedException();
        }

        public void LoadUserAuth(IAuthSession session, IOAuthTokens tokens)
        {
            throw new NotImplementedException();
        }

        public UserAuth GetUserAuth(string userAuthId)
        {
            // Returns a new empty UserAuth for any id.
            return new UserAuth();
        }

        public void SaveUserAuth(IAuthSession authSession)
        {
            throw new NotImplementedException();
        }

        public void SaveUserAuth(UserAuth userAuth)
        {
            throw new NotImplementedException();
        }

        public List<UserOAuthProvider> GetUserOAuthProviders(string userAuthId)
        {
            // Always returns exactly one provider entry with no fields set.
            return new List<UserOAuthProvider>() { 
                new UserOAuthProvider { }
            };
        }

        public UserAuth GetUserAuth(IAuthSession authSession, IOAuthTokens tokens)
        {
            throw new NotImplementedException();
        }

        public string CreateOrMergeAuthSession(IAuthSession authSession, IOAuthTokens tokens)
        {
            throw new NotImplementedException();
        }
    }
}
