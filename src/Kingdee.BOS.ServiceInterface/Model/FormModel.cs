/*
 * Describes a form as the form-model call returns it: a head entity, sub-heads and entries, each
 * with a key, a display name and its fields. Entries can nest child entries to any depth. The
 * collection types are plain lists, and the field list adds a lookup by key that ignores case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 获取表单模型
    /// </summary>
    public class GetFormModel
    {
        public string FormId { get; set; }
    }

    public class GetFormModelResponse
    {
        public GetFormModelResult Result { get; set; }
    }

    public class GetFormModelResult
    {
        public FormObjectModel Model { get; set; }
    }

    /// <summary>
    /// 表单模型：单据头、子单据头、分录（含子分录）
    /// </summary>
    public class FormObjectModel
    {
        public string FormId { get; set; }

        public HeadEntityInfo HeadEntity { get; set; }

        public EntityInfoCollection<HeadEntityInfo> SubHeadEntities { get; set; }

        public EntityInfoCollection<EntryEntityInfo> EntryEntities { get; set; }
    }

    public class EntityInfoCollection<T> : List<T>
    {
    }

    public class HeadEntityInfo
    {
        public string EntityKey { get; set; }

        public string FriendlyName { get; set; }

        public FieldInfoCollection Fields { get; set; }
    }

    public class EntryEntityInfo : HeadEntityInfo
    {
        /// <summary>
        /// 子分录
        /// </summary>
        public EntityInfoCollection<EntryEntityInfo> Children { get; set; }
    }

    public class FieldInfo
    {
        public string FieldKey { get; set; }

        public string FriendlyName { get; set; }

        /// <summary>
        /// System.TypeCode
        /// </summary>
        public int FieldTypeCode { get; set; }

        public int ElementType { get; set; }

        public bool MustInput { get; set; }
    }

    public class FieldInfoCollection : List<FieldInfo>
    {
        public bool Contains(string fieldKey)
        {
            // OrdinalIgnoreCase makes "FNumber" and "fnumber" match, and an empty list gives
            // false; a null key matches only a field whose key is also null.
            return this.Any(f => string.Equals(f.FieldKey, fieldKey, StringComparison.OrdinalIgnoreCase));
        }
    }
}
