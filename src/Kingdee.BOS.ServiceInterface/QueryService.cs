/*
 * Keeps query controllers in one process-wide cache. CreateQuery wraps a query model in a
 * controller, stores it under a new id and returns that id, which QueryService.GetControllerById
 * later resolves.
 */
using Kingdee.BOS.Core.DynamicService;
using ServiceStack.ServiceInterface;
using System;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 查询控制器缓存器
    /// </summary>
    public class QueryServiceControllerManager : DataEntity.Metadata.Service.MemoryCache<QueryServiceController>
    {
        /// <summary>
        /// 当前实例
        /// </summary>
        public static QueryServiceControllerManager Current { get { return current; } }

        private static QueryServiceControllerManager current = new QueryServiceControllerManager();

        private string NewControllerId()
        {
            // Removing the four hyphens from the 36-character GUID text leaves a 32-character hex
            // id.
            return Guid.NewGuid().ToString().Replace("-", "");
        }
        /// <summary>
        /// 创建一个查询条件
        /// </summary>
        /// <param name="qmodel"></param>
        public string CreateQuery(QueryObjectModel qmodel)
        {
            var controller = new QueryServiceController
            {
                QueryModel = qmodel
            };
            var cid = this.NewControllerId();
            // The id is new, so the factory stores this controller; the static instance is used
            // even when CreateQuery is called on another instance.
            current.GetOrAdd(cid, () => { return controller; });
            return cid;
        }
    }
}
