/*
 * Keeps a single process-wide cache of dynamic service models keyed by service id, built on the
 * MemoryCache base class. GetAll fetches form service models through DynamicServiceModelHelper and
 * stores each one in the cache. Load returns only models already put into the cache, such as those
 * GetAll has stored.
 */
using System;
using System.Collections.Generic;

using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 动态服务模型元数据管理类
    /// </summary>
    public class DynamicServiceModelManager : Kingdee.BOS.DataEntity.Metadata.Service.MemoryCache<DynamicServiceModel>
    {
        /// <summary>
        /// 服务全局类型集
        /// </summary>
        public GlobalDTOTypes GlobalDTOTypes { get; private set; }

        /// <summary>
        /// Created eagerly when the type is initialized; the private constructor keeps this the
        /// only instance.
        /// </summary>
        private static DynamicServiceModelManager current = new DynamicServiceModelManager();
        public static DynamicServiceModelManager Current
        {
            get
            {
                return current;
            }
        }

        private DynamicServiceModelManager()
        {
            GlobalDTOTypes = new GlobalDTOTypes();
        }

        /// <summary>
        /// 获取动态服务模型
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns></returns>
        public DynamicServiceModel Load(string serviceId)
        {
            DynamicServiceModel model;
            if (TryGet(serviceId, out model))
            {
                return model;
            }
            throw new NotImplementedException();
        }

        internal IEnumerable<FormServiceModel> GetAll(Context ctx)
        {
            foreach (FormServiceModel model in DynamicServiceModelHelper.GetAll(ctx))
            {
                // Each model is cached just before it is yielded, so a partly enumerated sequence
                // caches only the models reached so far.
                Put(model.ServiceId, model);
                yield return model;
            }
        }
    }
}
