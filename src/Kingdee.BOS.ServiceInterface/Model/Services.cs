/*
 * Describes the messages of three calls. The first reads the service category tree, where each
 * category may hold child categories, and the second lists the published services, each tagged
 * with a category id, a service id, a name and a version. The third invokes a custom business
 * service named by its type, with a dictionary of named parameters. Each response puts its payload
 * in a Result, and the custom service's own result is an untyped object.
 */
using System.Collections.Generic;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 获取服务分类
    /// </summary>
    public class GetServiceCategories
    {
    }

    public class GetServiceCategoriesResponse
    {
        public GetServiceCategoriesResult Result { get; set; }
    }

    public class GetServiceCategoriesResult
    {
        public ServiceCategoryCollection Categories { get; set; }
    }

    public class ServiceCategory
    {
        public string CategoryId { get; set; }

        public string CategoryName { get; set; }

        public ServiceCategoryCollection Children { get; set; }
    }

    public class ServiceCategoryCollection : List<ServiceCategory>
    {
    }

    /// <summary>
    /// 获取所有服务
    /// </summary>
    public class GetServiceModels
    {
    }

    public class GetServiceModelsResponse
    {
        /// <summary>
        /// Result starts as an empty object, so only Models has to be set.
        /// </summary>
        public GetServiceModelsResult Result { get; set; } = new GetServiceModelsResult();
    }

    public class GetServiceModelsResult
    {
        public ServiceDecription[] Models { get; set; }
    }

    /// <summary>
    /// 服务描述
    /// </summary>
    public class ServiceDecription
    {
        public string CategroyId { get; set; }

        public string ServiceId { get; set; }

        public string ServiceName { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// 调用自定义业务服务：Type为"类型全名, 程序集名"，类型须实现ICustomBusinessService
    /// </summary>
    public class CustomBusinessService
    {
        public string Type { get; set; }

        public Dictionary<string, object> Parameters { get; set; }
    }

    public class CustomBusinessServiceResponse
    {
        public CustomBusinessServiceResult Result { get; set; }
    }

    public class CustomBusinessServiceResult
    {
        public object Result { get; set; }
    }
}
