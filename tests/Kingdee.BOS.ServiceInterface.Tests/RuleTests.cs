/*
 * Calls the server-side conversion and building code in-process, without HTTP. The tests get a
 * context for the data center and read form metadata. They convert the form's save operation into
 * a service model, then check its DTO types, how operation results become a response status, and
 * the service type emitted from a model.
 */
using System;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.OperationWebService;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.DataEntity.Metadata.Service;
using Kingdee.BOS.ServiceHelper;
using ServiceStack.ServiceInterface;
using Xunit;

namespace Kingdee.BOS.ServiceInterface.Tests
{
    /// <summary>The first commit's code called directly: job 11, and the rules the jobs rest on</summary>
    public class RuleTests
    {
        /// <summary>
        /// Built once for the class, using the data center id that GetAccounts returns over HTTP.
        /// </summary>
        private static readonly Context Ctx = DataCenterService.GetDataCenterContext(Context.DataBaseCategory.Central, "5f3e2a1b9c8d7e6f5a4b3c2d");

        private static DynamicServiceModel SaveModel(string formId)
        {
            // Single() asserts that each tested form converts to exactly one service model, the
            // one for its save operation.
            return DynamicServiceConvertor.ConvertForm(Ctx, MetaDataServiceHelper.GetFormMetaData(Ctx, formId), new ServiceDesignParameter()).Single();
        }

        [Fact]
        public void ConvertForm_TurnsTheSaveOperationIntoAServiceModel()
        {
            var model = (FormServiceModel)SaveModel("BD_Material");
            Assert.Equal("BD_Material.Save", model.ServiceId);
            Assert.Equal("Save", model.OperationId);
            Assert.True(model.RequireAuthenticated);
            Assert.Equal("BD_MaterialSave", model.RequestDTOType.Name);
            // The request DTO lists its properties in this order, which differs from the
            // FNumber-first order GetFormModel gives for the head fields.
            Assert.Equal(new[] { "FName", "FNumber", "FSpecification" }, model.RequestDTOType.Properties.Select(p => p.Name));
            Assert.Equal("BD_MaterialSaveResponse", model.ResponseDTOType.Name);
            var result = (DTOComplexProperty)model.ResponseDTOType["Result"];
            Assert.Equal(new[] { "Id", "ResponseStatus" }, result.Type.Properties.Select(p => p.Name));
        }

        [Fact]
        public void ResultConvertor_NullOnSuccess_ElseValidationThenFailedOperateMessages()
        {
            var result = new OperationResult();
            result.OperateResult.Add(new OperateResult { SuccessStatus = true, Message = "saved" });
            // A result where all operations succeed, or a null result, converts to null, meaning
            // no error status.
            Assert.Null(ResultConvertor.Convert(result));
            Assert.Null(ResultConvertor.Convert(null));

            result.OperateResult.Add(new OperateResult { SuccessStatus = false, Message = "locked" });
            result.ValidationErrors.Add(new ValidationErrorInfo { Message = "must input" });
            var status = ResultConvertor.Convert(result);
            Assert.Equal("500", status.ErrorCode);
            // Validation errors come before failed operation messages. The successful "saved"
            // message is dropped, and the code is "500".
            Assert.Equal(new[] { "must input", "locked" }, status.Errors.Select(e => e.Message));
        }

        [Fact]
        public void DynamicServiceBuilder_EmitsAuthenticateOnlyWhenRequired()
        {
            foreach (bool required in new[] { true, false })
            {
                DynamicServiceModel model = SaveModel("SAL_SaleOrder");
                model.RequireAuthenticated = required;
                // Appends "True" or "False" to the type name so the two loop passes emit
                // differently named types. Each pass also uses its own builder name.
                model.FullTypeName += required;
                Type service = new DynamicServiceBuilder("Test" + required).BuildServiceType(model);
                // The emitted service derives from DynamicServiceInvoker with the request DTO,
                // here SAL_SaleOrderSave, as its first type argument.
                Assert.Equal(typeof(DynamicServiceInvoker<,>), service.BaseType.GetGenericTypeDefinition());
                Assert.Equal("SAL_SaleOrderSave", service.BaseType.GetGenericArguments()[0].Name);
                // With inherit false, only attributes declared on the emitted type itself are
                // checked.
                Assert.Equal(required, service.GetCustomAttributes(typeof(AuthenticateAttribute), false).Any());
                var invoked = (DynamicServiceAttribute)service.GetCustomAttributes(typeof(DynamicServiceAttribute), false).Single();
                Assert.Equal("SAL_SaleOrder.Save", invoked.ServiceId);
            }
        }
    }
}
