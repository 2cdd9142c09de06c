/*
 * Describes the messages for two calls that take no input. One call returns the data centers, each
 * with an id, a name, a service site URL and a version, and the other returns a single version
 * string. Each response holds its data in a Result object, not at the top level.
 */
namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 获取数据中心列表
    /// </summary>
    public class GetAccounts
    {
    }

    public class GetAccountsResponse
    {
        public GetAccountsResult Result { get; set; }
    }

    public class GetAccountsResult
    {
        public Account[] Accounts { get; set; }
    }

    /// <summary>
    /// 数据中心
    /// </summary>
    public class Account
    {
        public string AccountId { get; set; }

        public string AccountName { get; set; }

        public string ServiceSiteUrl { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// 获取数据中心版本号
    /// </summary>
    public class GetAccountVersion
    {
    }

    public class GetAccountVersionResponse
    {
        public GetAccountVersionResult Result { get; set; }
    }

    public class GetAccountVersionResult
    {
        public string Version { get; set; }
    }
}
