/*
 * Carries the messages of a query that is kept between calls. Creating a query from a model
 * trimmed to the wanted fields returns a query id, executing that id with filter and order strings
 * returns a list of value lists, and disposing the id frees the query. The query model can also
 * flatten all its fields into one list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 查询模型：客户端取回的表单模型，只留要查询的字段
    /// </summary>
    public class QueryObjectModel : FormObjectModel
    {
        /// <summary>
        /// 单据头、子单据头、分录的字段，每个分录后接其子分录的字段
        /// </summary>
        public List<FieldInfo> GetAllFields()
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            // A null head is skipped, and null sub-head or entry collections count as empty, but
            // each entity that is present needs a non-null Fields list because AddRange rejects
            // null.
            if (HeadEntity != null)
            {
                fields.AddRange(HeadEntity.Fields);
            }
            foreach (HeadEntityInfo entity in SubHeadEntities ?? Enumerable.Empty<HeadEntityInfo>())
            {
                fields.AddRange(entity.Fields);
            }
            // Entries are walked depth first, and null Children counts as none: for entry A whose
            // child B has a child C, followed by entry D, the fields come in the order A, B, C, D.
            foreach (EntryEntityInfo entry in EntryEntities ?? Enumerable.Empty<EntryEntityInfo>())
            {
                AddEntryFields(fields, entry);
            }
            return fields;
        }

        private static void AddEntryFields(List<FieldInfo> fields, EntryEntityInfo entry)
        {
            fields.AddRange(entry.Fields);
            foreach (EntryEntityInfo child in entry.Children ?? Enumerable.Empty<EntryEntityInfo>())
            {
                AddEntryFields(fields, child);
            }
        }
    }

    /// <summary>
    /// 创建查询，得到查询标识
    /// </summary>
    public class CreateQuery
    {
        public QueryObjectModel Model { get; set; }
    }

    public class CreateQueryResponse
    {
        /// <summary>
        /// Result starts non-null, so QueryId and Model can be set on it directly.
        /// </summary>
        public CreateQueryResult Result { get; set; } = new CreateQueryResult();
    }

    public class CreateQueryResult
    {
        public string QueryId { get; set; }

        public QueryObjectModel Model { get; set; }
    }

    /// <summary>
    /// 按查询标识执行查询
    /// </summary>
    public class ExecuteQuery
    {
        public string QueryId { get; set; }

        public string FilterString { get; set; }

        public string OrderString { get; set; }

        public RecordersNumber Recorders { get; set; }
    }

    /// <summary>
    /// 返回的记录数
    /// </summary>
    public class RecordersNumber
    {
    }

    public class ExecuteQueryResponse
    {
        public ExecuteQueryResult Result { get; set; }
    }

    public class ExecuteQueryResult
    {
        public List<List<object>> ResultData { get; set; }
    }

    /// <summary>
    /// 释放查询
    /// </summary>
    public class DisposeQuery
    {
        public string QueryId { get; set; }
    }

    public class DisposeQueryResponse
    {
    }
}
