/*
 * Answers a data center version request with a fixed version of 1.0 and does not read the request.
 */
using System;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 获取数据中心版本号服务
    /// </summary>
    public class GetAccountVersionService : SIService<GetAccountVersion>
    {
        protected override object RunInternal(GetAccountVersion request)
        {
            return new GetAccountVersionResponse
            {
                Result = new GetAccountVersionResult()
                {
                 Version="1.0"
                }
            };
        }
    }
}
