/*
 * Implements ICustomBusinessService by returning the request dictionary unchanged, so the caller
 * gets back exactly the parameters it sent.
 */
using System.Collections.Generic;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 类型描述：插件服务实现类
    /// </summary>
    public class CustomBusinessServicePlugin : ICustomBusinessService
    {
        public object Invoke(Dictionary<string, object> request)
        {
            return request;
        }
    }
}
