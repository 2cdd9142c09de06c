// Plain stand-in of the K3Cloud BOS platform, written for this project: form metadata (form, entities, fields),
// the system's top classes, and the query types.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class FormMetadata
    {
        public string Id { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        public LayoutInfo GetLayoutInfo()
        {
            return new LayoutInfo { Id = Id };
        }
    }

    public class LayoutInfo
    {
        public string Id { get; set; }
    }

    public class BusinessInfo
    {
        private readonly Form form;

        public BusinessInfo(Form form)
        {
            this.form = form;
            Entrys = new List<Entity>();
        }

        /// <summary>The form's entities: head, sub-heads, entries, sub-entries</summary>
        public List<Entity> Entrys { get; private set; }

        public Form GetForm()
        {
            return form;
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    using Kingdee.BOS.Core.Metadata.FieldElement;

    public class Entity
    {
        public Entity()
        {
            Fields = new List<Field>();
        }

        public string Key { get; set; }

        public string Name { get; set; }

        /// <summary>Key of the entity's primary key</summary>
        public string EntryPkFieldName { get; set; }

        public Type PkFieldType { get; set; }

        public List<Field> Fields { get; private set; }
    }

    public class HeadEntity : Entity
    {
    }

    public class SubHeadEntity : Entity
    {
    }

    public class EntryEntity : Entity
    {
    }

    /// <summary>An entry of an entry: one of its parent entry's rows has many</summary>
    public class SubEntryEntity : Entity
    {
        public EntryEntity ParentEntity { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field
    {
        private readonly Type propertyType;

        public Field(string key, string name, Type propertyType, int tabindex, bool mustInput = false)
        {
            Key = key;
            Name = name;
            this.propertyType = propertyType;
            Tabindex = tabindex;
            MustInput = mustInput;
        }

        public string Key { get; private set; }

        public string Name { get; private set; }

        public int Tabindex { get; private set; }

        public bool MustInput { get; private set; }

        public int ElementType { get; set; }

        public Type GetPropertyType()
        {
            return propertyType;
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class Form
    {
        public Form()
        {
            FormOperations = new List<FormOperation>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string SubSystemId { get; set; }

        public string FormServiceName { get; set; }

        public List<FormOperation> FormOperations { get; private set; }

        /// <summary>
        /// Always an empty list in this stub, so no PreOpenForm handler ever runs; the platform
        /// builds the plug-ins registered on the form.
        /// </summary>
        public List<AbstractDynamicFormPlugIn> CreateFormPlugIns()
        {
            return new List<AbstractDynamicFormPlugIn>();
        }

        /// <summary>Gives the form's view for IDynamicFormView</summary>
        public IResourceServiceProvider GetFormServiceProvider(bool isWebService)
        {
            return new Bill.BillServiceProvider();
        }
    }

    public class FormOperation
    {
        /// <summary>Assembly-qualified name of the OperationWebServiceDesigner that publishes the operation</summary>
        public string ServiceDesignerClass { get; set; }
    }
}

namespace Kingdee.BOS.Core.Metadata.SystemElement
{
    public class TopClass
    {
        public TopClass()
        {
            SubSystemList = new List<SubSystem>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public List<SubSystem> SubSystemList { get; private set; }
    }

    public class SubSystem
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }

        public List<SelectorItemInfo> SelectItems { get; set; }

        /// <summary>A DataTable.Select filter over the field keys</summary>
        public string FilterClauseWihtKey { get; set; }

        /// <summary>A DataTable.Select sort over the field keys</summary>
        public string OrderByClauseWihtKey { get; set; }
    }

    public class SelectorItemInfo
    {
        public string Key { get; set; }

        public static List<SelectorItemInfo> CreateItems(params string[] keys)
        {
            return keys.Select(k => new SelectorItemInfo { Key = k }).ToList();
        }
    }
}

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }
    }

    public class DynamicObjectCollection : List<DynamicObject>
    {
    }
}
