/*
 * Single entry contract for custom business classes: the request comes in as a name-to-value
 * dictionary and any object goes back.
 */
using System.Collections.Generic;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 自定义的业务类统一的服务入口
    /// </summary>
    public interface ICustomBusinessService
    {
        object Invoke(Dictionary<string, object> request);
    }
}
