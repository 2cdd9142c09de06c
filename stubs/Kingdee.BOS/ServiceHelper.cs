// Plain stand-in of the K3Cloud BOS platform, written for this project: the service helpers (sign-in, metadata,
// queries, dynamic services) over one sample data center held in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Authentication;
using Kingdee.BOS.Core.DynamicForm.OperationWebService;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Performance.Common;
using Kingdee.BOS.Util;

namespace Kingdee.BOS
{
    /// <summary>The one data center: its users, top classes, forms and each form's records</summary>
    internal static class SampleData
    {
        internal const string AccountId = "5f3e2a1b9c8d7e6f5a4b3c2d";

        /// <summary>User name to password cipher text</summary>
        internal static readonly Dictionary<string, string> Users = new Dictionary<string, string>
        {
            { "administrator", ConfidentialDataSecurityUtil.CipherText("admin123") },
            { "demo", ConfidentialDataSecurityUtil.CipherText("demo123") }
        };

        internal static readonly List<TopClass> TopClasses = new List<TopClass>
        {
            new TopClass { Id = "SCM", Name = "供应链", SubSystemList = { new SubSystem { Id = "BD", Name = "基础管理" }, new SubSystem { Id = "SAL", Name = "销售管理" } } },
            new TopClass { Id = "FIN", Name = "财务会计", SubSystemList = { new SubSystem { Id = "GL", Name = "总账" } } }
        };

        internal static readonly Dictionary<string, FormMetadata> Forms = new Dictionary<string, FormMetadata>();

        /// <summary>Each form's records: a column per field key and per primary key</summary>
        internal static readonly Dictionary<string, DataTable> Records = new Dictionary<string, DataTable>();

        static SampleData()
        {
            DataTable material = AddForm("BD_Material", "物料", "BD",
                new HeadEntity { Key = "FBillHead", Name = "基本信息", EntryPkFieldName = "FMATERIALID", PkFieldType = typeof(long), Fields = {
                    new Field("FName", "名称", typeof(string), 2, true),
                    new Field("FNumber", "编码", typeof(string), 1, true),
                    new Field("FSpecification", "规格型号", typeof(string), 3) } },
                new SubHeadEntity { Key = "SubHeadEntity", Name = "库存", EntryPkFieldName = "FMATERIALID", PkFieldType = typeof(long), Fields = {
                    new Field("FBaseUnit", "基本单位", typeof(string), 4),
                    new Field("FWeight", "重量", typeof(decimal), 5) } });
            material.Rows.Add(1L, "螺钉", "M001", "M3*10", "个", 0.01m);
            material.Rows.Add(2L, "螺母", "M002", "M3", "个", 0.005m);
            material.Rows.Add(3L, "垫片", "M003", "Φ3", "片", 0.002m);

            var entry = new EntryEntity { Key = "FSaleOrderEntry", Name = "订单明细", EntryPkFieldName = "FEntryID", PkFieldType = typeof(long), Fields = {
                new Field("FMaterialNumber", "物料编码", typeof(string), 1, true),
                new Field("FQty", "数量", typeof(decimal), 2, true),
                new Field("FPrice", "单价", typeof(decimal), 3) } };
            DataTable order = AddForm("SAL_SaleOrder", "销售订单", "SAL",
                new HeadEntity { Key = "FBillHead", Name = "单据头", EntryPkFieldName = "FID", PkFieldType = typeof(long), Fields = {
                    new Field("FBillNo", "单据编号", typeof(string), 1, true),
                    new Field("FDate", "日期", typeof(DateTime), 2, true),
                    new Field("FCustName", "客户", typeof(string), 3) } },
                entry,
                new SubEntryEntity { Key = "FOrderEntryPlan", Name = "交货计划", EntryPkFieldName = "FDetailID", PkFieldType = typeof(long), ParentEntity = entry, Fields = {
                    new Field("FPlanDate", "计划日期", typeof(DateTime), 1),
                    new Field("FPlanQty", "计划数量", typeof(decimal), 2) } });
            order.Rows.Add(1L, "XSDD000001", new DateTime(2026, 1, 5), "华南客户", 1L, "M001", 100m, 0.5m, 1L, new DateTime(2026, 1, 10), 100m);
            order.Rows.Add(2L, "XSDD000002", new DateTime(2026, 2, 1), "华东客户", 2L, "M002", 200m, 0.3m, 2L, new DateTime(2026, 2, 10), 200m);
        }

        private static DataTable AddForm(string id, string name, string subSystemId, params Entity[] entities)
        {
            var form = new Form { Id = id, Name = name, SubSystemId = subSystemId };
            form.FormOperations.Add(new FormOperation { ServiceDesignerClass = typeof(SaveServiceDesigner).AssemblyQualifiedName });
            var meta = new FormMetadata { Id = id, BusinessInfo = new BusinessInfo(form) };
            meta.BusinessInfo.Entrys.AddRange(entities);
            Forms[id] = meta;

            var table = new DataTable(id);
            foreach (Entity entity in entities)
            {
                if (!table.Columns.Contains(entity.EntryPkFieldName))
                    table.Columns.Add(entity.EntryPkFieldName, entity.PkFieldType);
                foreach (Field field in entity.Fields)
                    table.Columns.Add(field.Key, field.GetPropertyType());
            }
            Records[id] = table;
            return table;
        }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    public static class LoginServiceHelper
    {
        /// <summary>Succeeds for a user of the data center whose password cipher text matches</summary>
        public static LoginResult Login(PerformanceContext ctx, string serverUrl, LoginInfo info)
        {
            string cipher;
            string password = info.PasswordIsEncrypted ? info.Password : ConfidentialDataSecurityUtil.CipherText(info.Password);
            if (info.AcctID != SampleData.AccountId || info.Username == null
                || !SampleData.Users.TryGetValue(info.Username, out cipher) || cipher != password)
            {
                return new LoginResult { Message = "数据中心、用户名或密码错误" };
            }
            return new LoginResult
            {
                IsSuccessByAPI = true,
                Context = new Context { DBId = info.AcctID, UserName = info.Username }
            };
        }
    }

    public static class DataCenterService
    {
        public static Context GetDataCenterContext(Context.DataBaseCategory category, string acctId)
        {
            return new Context { DBId = acctId };
        }
    }

    public static class MetaDataServiceHelper
    {
        public static FormMetadata GetFormMetaData(Context ctx, string formId)
        {
            FormMetadata meta;
            if (formId == null || !SampleData.Forms.TryGetValue(formId, out meta))
                throw new KDException("FormNotFound", string.Format("表单“{0}”不存在", formId));
            return meta;
        }

        /// <summary>
        /// A fixed sample list in this stub, where the platform reads the top classes from the data
        /// center's metadata.
        /// </summary>
        public static List<TopClass> GetTopClasses(Context ctx)
        {
            return SampleData.TopClasses;
        }
    }

    public static class QueryServiceHelper
    {
        /// <summary>The form's records that match the filter, in the order asked, with the selected fields</summary>
        public static DynamicObjectCollection GetDynamicObjectCollection(Context ctx, QueryBuilderParemeter para)
        {
            DataTable table = SampleData.Records[MetaDataServiceHelper.GetFormMetaData(ctx, para.FormId).Id];
            var result = new DynamicObjectCollection();
            lock (table)
            {
                foreach (DataRow row in table.Select(para.FilterClauseWihtKey, para.OrderByClauseWihtKey))
                {
                    var record = new DynamicObject();
                    foreach (SelectorItemInfo item in para.SelectItems)
                        record[item.Key] = row.IsNull(item.Key) ? null : row[item.Key];
                    result.Add(record);
                }
            }
            return result;
        }
    }

    public static class DynamicServiceModelHelper
    {
        /// <summary>The web services that the forms' operations publish</summary>
        public static IEnumerable<FormServiceModel> GetAll(Context ctx)
        {
            return SampleData.Forms.Values.Select(meta =>
                (FormServiceModel)new SaveServiceDesigner().CreateServiceModel(ctx, meta, new ServiceDesignParameter()));
        }
    }
}
