/*
 * Builds the service category tree for the plugin from three fixed top categories with localized
 * names. Only the form services category has children, taken from the metadata top classes in the
 * current context, with their subsystems as a second level.
 */
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 获取插件所有分类服务
    /// </summary>
    public class ServiceCategoryService : SIService<GetServiceCategories>
    {
        protected override object RunInternal(GetServiceCategories request)
        {
            var response = new GetServiceCategoriesResponse
            {
                Result = new GetServiceCategoriesResult()
                {
                    Categories = this.GetAllCategories()
                }
            };
            return response;
        }

        /// <summary>
        /// Names come from ResManager by resource id for the SI subsystem; report/query and
        /// workflow get empty child collections rather than null.
        /// </summary>
        private ServiceCategoryCollection GetAllCategories()
        {
            return new ServiceCategoryCollection(){
              new ServiceCategory{ CategoryId="SCTop-FormServices",CategoryName=ResManager.LoadKDString("表单服务","002518030022883",SubSystemType.SI),
              Children=this.GetTopClasses()},
              new ServiceCategory{ CategoryId="SCTop-ReporyQueryService",CategoryName=ResManager.LoadKDString("报表和查询服务","002518030022884",SubSystemType.SI),
              Children=new ServiceCategoryCollection()}
              ,
              new ServiceCategory{ CategoryId="SCTop-WorkflowServices",CategoryName=ResManager.LoadKDString("工作流服务","002518030022885",SubSystemType.SI),
              Children=new ServiceCategoryCollection()}
              };
        }
        private ServiceCategoryCollection GetTopClasses()
        {
            ServiceCategoryCollection result = new ServiceCategoryCollection();
            // Each top class from MetaDataServiceHelper becomes one category node, in the order
            // returned.
            List<TopClass> list = MetaDataServiceHelper.GetTopClasses(this.Context);
            foreach (var item in list)
            {
                result.Add(this.ToServiceCategory(item));
            }
            return result;
        }

        /// <summary>
        /// Id and name are copied, and each subsystem becomes a child; subsystem nodes leave
        /// Children unset, so the tree stops at this level.
        /// </summary>
        private ServiceCategory ToServiceCategory(TopClass c)
        {
            var result = new ServiceCategory();
            result.CategoryId = c.Id;
            result.CategoryName = c.Name.ToString();
            result.Children =new ServiceCategoryCollection();
            foreach(var s in c.SubSystemList)
                result.Children.Add(this.ToServiceCategory(s));
            return result;
        }
        private ServiceCategory ToServiceCategory(SubSystem s)
        {
            return new ServiceCategory { 
                CategoryId = s.Id,
                CategoryName = s.Name.ToString()
            };
        }
    }
}
