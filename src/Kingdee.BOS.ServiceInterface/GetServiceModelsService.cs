/*
 * Lists every form service model stored for the current context as a service description. Each
 * carries its subsystem as category id, the request DTO type name as service id, and the friendly
 * name and version.
 */
using Kingdee.BOS.Core.DynamicService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 获取插件所有的服务
    /// </summary>
    public class GetServiceModelsService:SIService<GetServiceModels>
    {
        protected override object RunInternal(GetServiceModels request)
        {
            return new GetServiceModelsResponse
            {
                Result = { Models = this.GetAllServiceModels().ToArray() }
            };
        }

        /// <summary>
        /// Lazy iterator, run once by ToArray in RunInternal; the foreach casts each item from
        /// GetAll to FormServiceModel.
        /// </summary>
        private IEnumerable<ServiceDecription> GetAllServiceModels()
        {
            foreach (FormServiceModel model in Kingdee.BOS.ServiceHelper.DynamicServiceModelHelper.GetAll(this.Context))
            {
                yield return this.ToServiceDescription(model);
            }
        }
        private ServiceDecription ToServiceDescription(FormServiceModel item)
        {
            return new ServiceDecription
            {
                CategroyId = item.SubSystemId,
                ServiceId = item.RequestDTOType.Name,
                ServiceName = item.FriendlyName,
                Version =item.Version
            };
        }
    }
}
