// Plain stand-in of the K3Cloud BOS platform, written for this project: the form view behind a form service,
// its open parameters and plug-ins, and the result of an operation. The bill view runs Save on the sample records.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.DataEntity.Metadata.Service;

namespace Kingdee.BOS.Core.DynamicForm
{
    public enum OperationStatus
    {
        ADDNEW
    }

    public enum CreateFrom
    {
        Default
    }

    public static class FormConst
    {
        public const string PlugIns = "PlugIns";
    }

    public interface IResourceServiceProvider : IServiceProvider
    {
    }

    public interface IDynamicFormView : IDisposable
    {
        void Initialize(DynamicFormOpenParameter openParameter, IResourceServiceProvider provider);
    }

    public class DynamicFormOpenParameter
    {
        private readonly Dictionary<string, object> customParameters = new Dictionary<string, object>();

        public DynamicFormOpenParameter(string formId, string layoutId)
        {
            FormId = formId;
            LayoutId = layoutId;
        }

        public string FormId { get; private set; }

        public string LayoutId { get; set; }

        public Context Context { get; set; }

        public string ServiceName { get; set; }

        public string PageId { get; set; }

        public FormMetadata FormMetaData { get; set; }

        public OperationStatus Status { get; set; }

        public CreateFrom CreateFrom { get; set; }

        public int ParentId { get; set; }

        public string GroupId { get; set; }

        public void SetCustomParameter(string key, object value)
        {
            customParameters[key] = value;
        }
    }

    public class ValidationErrorInfo
    {
        public string Message { get; set; }
    }

    public class OperateResult
    {
        public bool SuccessStatus { get; set; }

        public string Message { get; set; }
    }

    public interface IOperationResult
    {
        bool IsSuccess { get; }

        List<ValidationErrorInfo> ValidationErrors { get; }

        List<OperateResult> OperateResult { get; }
    }

    public class OperationResult : IOperationResult
    {
        public OperationResult()
        {
            ValidationErrors = new List<ValidationErrorInfo>();
            OperateResult = new List<OperateResult>();
        }

        /// <summary>No validation error and no failed operate result</summary>
        public bool IsSuccess
        {
            get { return ValidationErrors.Count == 0 && OperateResult.All(r => r.SuccessStatus); }
        }

        public List<ValidationErrorInfo> ValidationErrors { get; private set; }

        public List<OperateResult> OperateResult { get; private set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

    public abstract class AbstractDynamicFormPlugIn
    {
        public virtual void PreOpenForm(PreOpenFormEventArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class PreOpenFormEventArgs
    {
        public PreOpenFormEventArgs(Context context, DynamicFormOpenParameter openParameter)
        {
            Context = context;
            OpenParameter = openParameter;
        }

        public Context Context { get; private set; }

        public DynamicFormOpenParameter OpenParameter { get; private set; }

        /// <summary>Set by a plug-in to stop the form from opening</summary>
        public bool Cancel { get; set; }
    }
}

namespace Kingdee.BOS.Core.Bill
{
    public interface IBillWebService : IDynamicFormView
    {
        /// <summary>The result of the last operation</summary>
        IOperationResult OperationResult { get; }

        /// <summary>
        /// Unlike the platform's save, which runs the form's operation plug-ins and validators and
        /// writes to the database, this stub ignores operationId, checks only head fields marked
        /// MustInput for null or empty text, and appends one row to the in-memory sample table,
        /// leaving sub-head, entry and sub-entry values unset.
        /// </summary>
        object ExcuteOperation(DynamicServiceModel serviceModel, string operationId, object request);
    }

    public class BillOpenParameter : DynamicFormOpenParameter
    {
        public BillOpenParameter(string formId, string layoutId)
            : base(formId, layoutId)
        {
        }

        public object PkValue { get; set; }

        public string DefaultBillTypeId { get; set; }

        public string DefaultBusinessFlowId { get; set; }
    }

    internal class BillServiceProvider : IResourceServiceProvider
    {
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IDynamicFormView) ? new BillView() : null;
        }
    }

    /// <summary>Saves a new record, from the request's head fields, into the form's sample records</summary>
    internal class BillView : IBillWebService
    {
        private DynamicFormOpenParameter openParameter;

        public IOperationResult OperationResult { get; private set; }

        public void Initialize(DynamicFormOpenParameter openParameter, IResourceServiceProvider provider)
        {
            this.openParameter = openParameter;
        }

        public object ExcuteOperation(DynamicServiceModel serviceModel, string operationId, object request)
        {
            var result = new OperationResult();
            OperationResult = result;
            Entity head = openParameter.FormMetaData.BusinessInfo.Entrys.OfType<HeadEntity>().First();
            Dictionary<string, object> values = head.Fields.ToDictionary(f => f.Key, f => request.GetType().GetProperty(f.Key).GetValue(request));
            foreach (Field f in head.Fields.Where(f => f.MustInput && (values[f.Key] == null || "".Equals(values[f.Key]))))
                result.ValidationErrors.Add(new ValidationErrorInfo { Message = string.Format("字段“{0}”是必录项", f.Name) });
            object response = serviceModel.ResponseDTOType.NewInstance();
            if (!result.IsSuccess)
                return response;

            DataTable table = SampleData.Records[openParameter.FormId];
            long id;
            lock (table)
            {
                id = Convert.ToInt64(table.Compute("MAX(" + head.EntryPkFieldName + ")", null)) + 1;
                DataRow row = table.NewRow();
                row[head.EntryPkFieldName] = id;
                foreach (var value in values)
                    row[value.Key] = value.Value ?? DBNull.Value;
                table.Rows.Add(row);
            }
            var resultProperty = (DTOComplexProperty)serviceModel.ResponseDTOType["Result"];
            object resultValue = resultProperty.Type.NewInstance();
            resultProperty.Type["Id"].SetValue(resultValue, id);
            resultProperty.SetValue(response, resultValue);
            return response;
        }

        public void Dispose()
        {
        }
    }
}
