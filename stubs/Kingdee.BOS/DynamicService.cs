// Plain stand-in of the K3Cloud BOS platform, written for this project: dynamic service models, the DTO types
// they describe, and the designer that publishes a form's Save operation as a web service.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.DataEntity.Metadata.Service;
using ServiceStack.ServiceInterface.ServiceModel;

namespace Kingdee.BOS.DataEntity.Metadata.Service
{
    public class MemoryCache<T>
    {
        private readonly ConcurrentDictionary<string, T> items = new ConcurrentDictionary<string, T>();

        public bool TryGet(string key, out T value)
        {
            return items.TryGetValue(key, out value);
        }

        public void Put(string key, T value)
        {
            items[key] = value;
        }

        public T GetOrAdd(string key, Func<T> create)
        {
            return items.GetOrAdd(key, k => create());
        }

        public void Remove(string key)
        {
            T value;
            items.TryRemove(key, out value);
        }
    }

    /// <summary>The CLR types built for DTO types, by TypeId</summary>
    public class RuntimeServiceTypeCache : MemoryCache<Type>
    {
        private static readonly RuntimeServiceTypeCache current = new RuntimeServiceTypeCache();

        public static RuntimeServiceTypeCache Current
        {
            get { return current; }
        }
    }

    public class DTOTypeLoadException : Exception
    {
        public DTOTypeLoadException(DTOType type)
            : base("The CLR type of " + type.FullTypeName + " is not built yet")
        {
            Type = type;
        }

        public DTOType Type { get; private set; }
    }

    public class ServiceModelAttrDef
    {
        public ServiceModelAttrDef()
        {
            PropertySettings = new Dictionary<string, object>();
        }

        /// <summary>An attribute type with a parameterless constructor</summary>
        public Type AttributeType { get; set; }

        /// <summary>Values of the attribute's named properties</summary>
        public Dictionary<string, object> PropertySettings { get; private set; }
    }

    public class DTOProperty
    {
        private readonly Type clrType;

        public DTOProperty(string name, Type clrType)
        {
            Name = name;
            this.clrType = clrType;
        }

        public string Name { get; private set; }

        public virtual Type GetCLRType()
        {
            return clrType;
        }

        public ServiceModelAttrDef GetAttributeDef()
        {
            return new ServiceModelAttrDef { AttributeType = typeof(DataMemberAttribute) };
        }

        public void SetValue(object dto, object value)
        {
            dto.GetType().GetProperty(Name).SetValue(dto, value);
        }
    }

    /// <summary>A property whose type is another DTO type</summary>
    public class DTOComplexProperty : DTOProperty
    {
        public DTOComplexProperty(string name, DTOType type)
            : base(name, null)
        {
            Type = type;
        }

        public DTOType Type { get; private set; }

        public override Type GetCLRType()
        {
            Type clrType;
            if (!RuntimeServiceTypeCache.Current.TryGet(Type.TypeId, out clrType))
                throw new DTOTypeLoadException(Type);
            return clrType;
        }
    }

    public class DTOType
    {
        public DTOType(string fullTypeName, params DTOProperty[] properties)
        {
            TypeId = FullTypeName = fullTypeName;
            Properties = properties;
        }

        public string TypeId { get; private set; }

        public string FullTypeName { get; private set; }

        public string Name
        {
            get { return FullTypeName.Substring(FullTypeName.LastIndexOf('.') + 1); }
        }

        public DTOType BaseType { get; set; }

        public DTOProperty[] Properties { get; private set; }

        public DTOProperty this[string propertyName]
        {
            get { return Properties.First(p => p.Name == propertyName); }
        }

        /// <summary>The CLR type built for it, or null</summary>
        public Type CLRType
        {
            get
            {
                Type clrType;
                RuntimeServiceTypeCache.Current.TryGet(TypeId, out clrType);
                return clrType;
            }
        }

        public object NewInstance()
        {
            return Activator.CreateInstance(CLRType);
        }

        public ServiceModelAttrDef[] GetAttributeDef()
        {
            return new[] { new ServiceModelAttrDef { AttributeType = typeof(DataContractAttribute) } };
        }

        /// <summary>An enumeration item</summary>
        public static DTOType CreateEnumType()
        {
            return new DTOType("Kingdee.BOS.ServiceInterface.GlobalTypes.EnumType",
                new DTOProperty("Value", typeof(string)), new DTOProperty("Caption", typeof(string)));
        }

        /// <summary>A text in one language</summary>
        public static DTOType CreateMLType()
        {
            return new DTOType("Kingdee.BOS.ServiceInterface.GlobalTypes.MLType",
                new DTOProperty("Lcid", typeof(int)), new DTOProperty("Value", typeof(string)));
        }
    }
}

namespace Kingdee.BOS.Core.DynamicService
{
    public interface IServiceController
    {
        DynamicServiceModel ServiceModel { get; set; }

        object Invoke(object session, object request);
    }

    public class DynamicServiceModel
    {
        public string ServiceId { get; set; }

        /// <summary>Full name of the service type to emit</summary>
        public string FullTypeName { get; set; }

        public bool RequireAuthenticated { get; set; }

        public DTOType RequestDTOType { get; set; }

        public DTOType ResponseDTOType { get; set; }

        public string FriendlyName { get; set; }

        public string Version { get; set; }

        /// <summary>Assembly-qualified name of the IServiceController that runs the service</summary>
        public string ControllerClass { get; set; }

        public object Invoke(object session, object request)
        {
            var controller = (IServiceController)Activator.CreateInstance(TypesContainer.GetOrRegister(ControllerClass));
            controller.ServiceModel = this;
            return controller.Invoke(session, request);
        }
    }

    /// <summary>A form operation published as a web service</summary>
    public class FormServiceModel : DynamicServiceModel
    {
        public FormServiceModel()
        {
            ControllerClass = "Kingdee.BOS.ServiceInterface.FormServiceController, Kingdee.BOS.ServiceInterface";
        }

        public string FormId { get; set; }

        public string OperationId { get; set; }

        public string SubSystemId { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.OperationWebService
{
    public class ServiceDesignParameter
    {
    }

    public abstract class OperationWebServiceDesigner
    {
        public abstract DynamicServiceModel CreateServiceModel(Context ctx, FormMetadata meta, ServiceDesignParameter para);
    }

    /// <summary>Publishes a form's Save: a request property per head field; the response's Result has the new Id</summary>
    public class SaveServiceDesigner : OperationWebServiceDesigner
    {
        private const string Namespace = "Kingdee.BOS.ServiceInterface.DynamicServiceStub.";

        public override DynamicServiceModel CreateServiceModel(Context ctx, FormMetadata meta, ServiceDesignParameter para)
        {
            Form form = meta.BusinessInfo.GetForm();
            Entity head = meta.BusinessInfo.Entrys.OfType<HeadEntity>().First();
            string name = Namespace + meta.Id + "Save";
            //值类型可空，未录入即为null
            DTOProperty[] fields = head.Fields.Select(f => new DTOProperty(f.Key, f.GetPropertyType().IsValueType
                ? typeof(Nullable<>).MakeGenericType(f.GetPropertyType()) : f.GetPropertyType())).ToArray();
            var result = new DTOType(name + "Result",
                new DTOProperty("Id", head.PkFieldType), new DTOProperty("ResponseStatus", typeof(ResponseStatus)));
            return new FormServiceModel
            {
                ServiceId = meta.Id + ".Save",
                FormId = meta.Id,
                OperationId = "Save",
                SubSystemId = form.SubSystemId,
                FullTypeName = name + "Service",
                RequireAuthenticated = true,
                FriendlyName = form.Name + "保存",
                Version = "1.0",
                RequestDTOType = new DTOType(name, fields),
                ResponseDTOType = new DTOType(name + "Response", new DTOComplexProperty("Result", result))
            };
        }
    }
}
