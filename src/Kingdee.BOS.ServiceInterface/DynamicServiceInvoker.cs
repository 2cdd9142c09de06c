/*
 * Base for emitted service classes: ServiceStack calls Run, which loads the service model named by
 * the class's DynamicServiceAttribute and hands it the session and request.
 */
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System;

namespace Kingdee.BOS.ServiceInterface
{
    public class DynamicServiceInvoker<TRequest, TResponse> : ServiceBase<TRequest>
    {
        public Core.DynamicService.DynamicServiceModel ServiceModel
        {
            get
            {
                // GetType returns the emitted subclass, which carries the attribute set by
                // DynamicServiceBuilder; inherit is true, so a further subclass still finds it.
                var attrs = this.GetType().GetCustomAttributes(typeof(DynamicServiceAttribute), true);
                if(attrs.Length>0)
                {
                   var serviceId= (attrs[0] as DynamicServiceAttribute).ServiceId;
                    return DynamicServiceModelManager.Current.Load(serviceId);
                }
                return null;
            }
        }

        protected override object Run(TRequest request)
        {
            var svcModel = this.ServiceModel;
            return svcModel.Invoke(this.Session, request);
        }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class DynamicServiceAttribute:Attribute
    {
        public DynamicServiceAttribute()
        {
        }
        /// <summary>
        /// Matched by name when DynamicServiceBuilder sets PropertySettings["ServiceId"].
        /// </summary>
        public string ServiceId { get; set; }
    }
}
