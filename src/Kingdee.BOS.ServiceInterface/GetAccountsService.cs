/*
 * Returns an account list holding exactly one account, filled from the SIConfiguration account id,
 * site name and site URL, with the version fixed at 1.0; the request itself is not read.
 */
using ServiceStack;
using System;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 获取数据中心账号列表
    /// </summary>
    public class GetAccountsService : SIService<GetAccounts>
    {
        protected override object RunInternal(GetAccounts request)
        {
            return new GetAccountsResponse
            {
                Result = new GetAccountsResult
                {
                    Accounts = new[]{
                        new Account{AccountId=SIConfiguration.AccountId,AccountName=SIConfiguration.SISiteName,ServiceSiteUrl=SIConfiguration.SISiteUrl,Version="1.0"}
                    }
                }
            };
        }
    }
}
