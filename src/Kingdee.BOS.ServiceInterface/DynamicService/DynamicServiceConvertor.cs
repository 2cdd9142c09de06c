/*
 * Turns the operations of a form's metadata into service models, one for each operation whose
 * designer class resolves to an OperationWebServiceDesigner. The method is an iterator, so nothing
 * runs until the result is enumerated. Each designer is created by reflection and asked to build
 * its model from the context, metadata and design parameter.
 */
using System;
using System.Collections.Generic;

using Kingdee.BOS.Resource;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.DynamicForm.OperationWebService;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 动态服务转换类
    /// </summary>
    public class DynamicServiceConvertor
    {
        /// <summary>
        /// 转换单据 到 动态服务模型集
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="meta"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public static IEnumerable<DynamicServiceModel> ConvertForm(Context ctx, FormMetadata meta,
            ServiceDesignParameter para)
        {
            List<FormOperation> ops = meta.BusinessInfo.GetForm().FormOperations;
            foreach (FormOperation op in ops)
            {
                // An operation with no designer class name, an unresolvable type or a type of
                // another kind is skipped silently instead of failing.
                if (String.IsNullOrEmpty(op.ServiceDesignerClass))
                {
                    continue;
                }
                Type designerClass = TypesContainer.GetOrRegister(op.ServiceDesignerClass);
                if (designerClass == null)
                {
                    continue;
                }
                // The designer type needs a parameterless constructor, since no arguments are
                // passed.
                OperationWebServiceDesigner designer = Activator.CreateInstance(designerClass) as OperationWebServiceDesigner;
                if (designer == null)
                {
                    continue;
                }
                yield return designer.CreateServiceModel(ctx, meta, para);
            }
        }
    }
}
