/*
 * Logs a user in through LoginServiceHelper with a new performance context whose transaction id
 * gets a fresh Guid on every call.
 */
using System;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Performance.Common;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core;

namespace Kingdee.BOS.ServiceInterface
{
    public class LoginHelper
    {
        public static LoginResult Login(KDIdentity id, string password, bool passwordIsEncrypted, int lcid = 2052)
        {
            PerformanceContext ctx = PerformanceContext.Create();
            ctx.UserTransactionId = "login.aspx_" + Guid.NewGuid().ToString();

            //密码加密
            string pwd = password;
            // A plain password is ciphered here, so the LoginInfo can always mark the password as
            // encrypted. The lcid parameter defaults to 2052 when not given.
            if (!passwordIsEncrypted)
            {
                pwd = ConfidentialDataSecurityUtil.CipherText(password);
            }

            return LoginServiceHelper.Login(ctx, "", new LoginInfo
            {
                AcctID = id.AccountId,
                Username = id.UserName,
                Password = pwd,
                Lcid = lcid,
                AuthenticateType = AuthenticationType.UserLogin,
                PasswordIsEncrypted = true
            });
        }
    }
}
