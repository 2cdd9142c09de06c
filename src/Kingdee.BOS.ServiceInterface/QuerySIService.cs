/*
 * SIService is the base for internal services: it requires authentication for POST, and Run makes
 * sure the session yields a Context before handing the request to RunInternal. QueryService adds
 * lookup of query controllers by id in the shared QueryServiceControllerManager. The ids it looks
 * up are the ones returned by that manager's CreateQuery.
 */
using ServiceStack.ServiceHost;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.DataEntity.Metadata.Service;
using Kingdee.BOS.Resource;
using ServiceStack.ServiceInterface;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 系统内部服务基类
    /// </summary>
    [Authenticate(ApplyTo.Post)]
    public abstract class SIService<T> : ServiceBase<T>
    {
        /// <summary>
        /// 相当于构造方法
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected abstract object RunInternal(T request);
        /// <summary>
        /// 上下文
        /// </summary>
        protected Kingdee.BOS.Context Context
        {
            get
            {
                // The context is fetched from the session on every access rather than stored.
                return this.Session.GetAppContext();
            }
        }

        protected override object Run(T request)
        {
            // A missing context here points to an expired or absent login, so RunInternal runs
            // only once this check has passed.
            G.NotNull(this.Context, ResManager.LoadKDString("Context不能为空，可能是会话超时或没有登录", "002518030022886", SubSystemType.BASE));

            return RunInternal(request);
        }
    }

    /// <summary>
    /// 查询(不做任何权限控制）
    /// 所有查询，先请求FormService.Inspect/Query获取标识，再以此标识调用此类进行查询
    /// </summary>
    public abstract class QueryService<T> : SIService<T>
    {
        public QueryServiceController GetControllerById(string queryId)
        {
            QueryServiceController controller;
            // An unknown id throws a KDException rather than returning null.
            if (this.ControllerManager.TryGet(queryId, out controller))
            {
                return controller;
            }
            else
            {
                throw new Kingdee.BOS.KDException("####", ResManager.LoadKDString("查询状态标识未发现，原因可能是未创建查询或服务端应用被复位", "002518030022881", SubSystemType.BASE));
            }
        }
        public QueryServiceControllerManager ControllerManager { get { return QueryServiceControllerManager.Current; } }
    }
}
