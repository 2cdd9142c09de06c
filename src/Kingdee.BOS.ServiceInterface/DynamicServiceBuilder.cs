/*
 * Generates service stub and DTO classes at runtime with Reflection.Emit into one dynamic assembly
 * per builder. A service model's request and response DTO definitions are walked for base and
 * complex property types. Each is emitted as a public class with field-backed properties and
 * attributes, and cached in RuntimeServiceTypeCache by type id. The service class is then emitted
 * as a subclass of DynamicServiceInvoker closed over the root request and response types, tagged
 * with its service id. Each Build method runs through SafeDo, so all instances share one lock and
 * one static traversal stack.
 */
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.DataEntity.Metadata.Service;
using ServiceStack.ServiceInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Kingdee.BOS.ServiceInterface
{
    public class DynamicServiceBuilder
    {
        /// <summary>
        /// Holds the types built from the request and response DTO definitions: the first type of
        /// each array is the root DTO, and every later one goes to ReferTypes.
        /// </summary>
        private class DTOCLRTypes
        {
            public DTOCLRTypes()
            {
                this.ReferTypes = new List<Type>();
            }

            public Type RequestType { get; set; }

            public Type ResponseType { get; set; }

            public List<Type> ReferTypes { get; private set; }
            internal void AddRequestTypes(Type[] types)
            {
                this.AddTypes(types, (Type t) => this.RequestType = t);
            }

            internal void AddResponseTypes(Type[] types)
            {
                this.AddTypes(types, (Type t) => this.ResponseType = t);
            }

            /// <summary>
            /// Relies on BuildDTOType placing the root type first; for [Order, Customer, Address],
            /// Order goes to setfirst and the other two are appended to ReferTypes.
            /// </summary>
            private void AddTypes(Type[] types,Action<Type> setfirst)
            {
                G.AtLeastOne("types", types);
                for (var i = 0; i < types.Length; i++)
                {
                    if (i == 0)
                        setfirst(types[i]);
                    else
                        this.ReferTypes.Add(types[i]);
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every builder instance; it is both the lock object in SafeDo
        /// and the pending-build stack filled by TravelAllTypesToBuild.
        /// </summary>
        private static Stack<DTOType> DTOTypesStack = new Stack<DTOType>();

        private AssemblyBuilder asmBuilder;

        private ModuleBuilder moduleBuilder;

        /// <summary>
        /// The name ns is used for the assembly, the module and the module file ns.dll; RunAndSave
        /// lets the emitted types be used at once and also written out by Save.
        /// </summary>
        public DynamicServiceBuilder(string ns = "Kingdee.BOS.ServiceInterface.DynamicServiceStub")
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = ns;
            this.asmBuilder = currentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave);
            this.moduleBuilder = this.asmBuilder.DefineDynamicModule(ns, ns + ".dll");
        }

        public Assembly CurrentAssembly
        {
            get { return asmBuilder; }
        }

        public Type BuildServiceType(DynamicServiceModel def)
        {
            // BuildServiceCLRType calls BuildDTOType, which enters SafeDo again; Monitor locks are
            // reentrant, so the nested lock on the same thread does not block.
            return SafeDo(() => BuildServiceCLRType(def));
        }

        private Type BuildServiceCLRType(DynamicServiceModel def)
        {
            var dto = BuildDTO(def);
            var sad = new ServiceModelAttrDef()
            {
                AttributeType = typeof(DynamicServiceAttribute),
            };
            sad.PropertySettings["ServiceId"] = def.ServiceId;
            // The service class derives from DynamicServiceInvoker closed over the root request
            // and response types; its DynamicServiceAttribute carries ServiceId so the invoker can
            // find its model at run time.
            var gt = typeof(DynamicServiceInvoker<,>)
               .MakeGenericType(new[] { dto.RequestType, dto.ResponseType });
            // An empty type id keeps the service type out of RuntimeServiceTypeCache;
            // AuthenticateAttribute is added only when the model requires authentication.
            if (def.RequireAuthenticated)
                return BuildCLRType("", def.FullTypeName, null, gt, new ServiceModelAttrDef[] { sad, NewAuthAttrDef() });
            return BuildCLRType("", def.FullTypeName, null, gt, new ServiceModelAttrDef[] { sad });
        }

        private DTOCLRTypes BuildDTO(DynamicServiceModel def)
        {
            var result = new DTOCLRTypes();
            // Request and response DTOs are walked separately, each call clearing the shared
            // stack; types already built for the request are reused through the cache or the
            // module name lookup.
            result.AddRequestTypes(this.BuildDTOType(def.RequestDTOType));
            var responseTypes = BuildDTOType(def.ResponseDTOType);
            result.AddResponseTypes(responseTypes);
            return result;
        }

        public void Save(string filename)
        {
            this.asmBuilder.Save(filename);
        }

        /// <summary>
        /// Each DTO is walked on its own and its built types appended in turn, so the array is
        /// grouped by input DTO, with the root first within each group.
        /// </summary>
        public Type[] BuildDTOTypes(DTOType[] dtoTypes)
        {
           return SafeDo(() =>
            {
                List<Type> result = new List<Type>();
                foreach (var dto in dtoTypes)
                {
                   result.AddRange(this.BuildDTOType(dto));
                }
                return result.ToArray();
            });
        }
        public Type[] BuildDTOType(DTOType dtoType, bool auth = false)
        {
            return SafeDo(() =>
            {
                List<Type> result = new List<Type>();
                // Clearing drops leftovers from an earlier call, since the stack is static and
                // shared.
                DTOTypesStack.Clear();
                TravelAllTypesToBuild(dtoType);
                // Pop order is the reverse of push order, so a type's base and property types,
                // pushed after it, are built before it: for A with base B and a property of type
                // C, pushes are A, B, C and builds run C, B, A.
                while (DTOTypesStack.Count > 0)
                {
                    var tf = DTOTypesStack.Pop();
                    try
                    {
                        var t = this.BuildType(auth, tf);
                        result.Add(t);
                    }
                    catch (DTOTypeLoadException dtoe)
                    {
                        try
                        {
                            result.Add(BuildType(false, dtoe.Type));
                        }
                        catch (DTOTypeLoadException dtoe2)
                        {
                            result.Add(BuildType(false, dtoe2.Type));
                        }
                        result.Add(BuildType(auth, tf));
                    }
                }
                // Any entry still a TypeBuilder is finished with CreateType so the array holds
                // created types only.
                for (var i = 0; i < result.Count; i++)
                {
                    //如果生成的类型，传入创建属性，作为父类创建。后续可以直接属性类型的TypeBuilder.AsType()
                    if (result[i] is TypeBuilder)
                    {
                        result[i] = (result[i] as TypeBuilder).CreateType();
                    }
                }
                // Reversing the build order puts the root DTO first, which DTOCLRTypes.AddTypes
                // relies on; for the A, B, C example the built list [C, B, A] becomes [A, B, C].
                result.Reverse();
                return result.ToArray();
            });
        }

        private Type BuildType(bool auth, DTOType dtoTypeDef)
        {
            Type result = null;
            // A cache hit on TypeId returns the cached type with no emit work, so the auth flag
            // has no effect for a type already built.
            if (!RuntimeServiceTypeCache.Current.TryGet(dtoTypeDef.TypeId,out result))
            {
                //支持继承的时候的父类，这里的父类还不带属性，只是有个名称
                var parent = dtoTypeDef.BaseType == null ? null : dtoTypeDef.BaseType.CLRType;
                // With auth, AuthenticateAttribute is appended after the type's own attribute
                // definitions.
                if(auth)
                {
                    var attrs = dtoTypeDef.GetAttributeDef().ToList();
                    attrs.Add(NewAuthAttrDef());
                    result = this.BuildCLRType(dtoTypeDef.TypeId, dtoTypeDef.FullTypeName,
                     dtoTypeDef.Properties, parent, attrs.ToArray());
                }
                else
                {
                    result = this.BuildCLRType(dtoTypeDef.TypeId, dtoTypeDef.FullTypeName,
                     dtoTypeDef.Properties, parent, dtoTypeDef.GetAttributeDef());
                }
                // Replaces any TypeBuilder that BuildCLRType cached under the same id with the
                // finished type.
                RuntimeServiceTypeCache.Current.Put(dtoTypeDef.TypeId, result);
            }
            return result;
        }
        public ServiceModelAttrDef NewAuthAttrDef()
        {
            return new ServiceModelAttrDef()
            {
                AttributeType = typeof(AuthenticateAttribute)
            };
        }
        private T SafeDo<T>(Func<T> func)
        {
            // Locks the static stack, so builds on all builder instances run one at a time.
            lock (DTOTypesStack)
            {
                return func();
            }
        }

        /// <summary>
        /// Pushes the type, then recursively its base type and each complex property type not
        /// already on the stack; nothing is popped during the walk, so each type is pushed at most
        /// once and cyclic references stop.
        /// </summary>
        private void TravelAllTypesToBuild(DTOType type)
        {
            DTOTypesStack.Push(type);
            if(type.BaseType!=null
                && !DTOTypesStack.Contains(type.BaseType))
                TravelAllTypesToBuild(type.BaseType);
            var complexTypes = (from p in type.Properties
                               let ct = p as DTOComplexProperty
                               where ct != null
                               select ct).ToArray();
            foreach (var cp in complexTypes)
            {
                if (!DTOTypesStack.Contains(cp.Type))
                    TravelAllTypesToBuild(cp.Type);
            }
        }



        private Type BuildCLRType(string typeId, string typeName, DTOProperty[] properties, Type parentType = null, params ServiceModelAttrDef[] attrs)
        {
            // A type with the same full name already in this module is returned as is, without
            // checking its properties or attributes.
            var existedTypes = this.moduleBuilder.FindTypes((t, o) => t.FullName == typeName, null);
            if (existedTypes.Length > 0)
            {
                return existedTypes[0];
            }
            TypeBuilder typeBuilder;
            if (parentType != null)
                typeBuilder = this.moduleBuilder.DefineType(typeName, TypeAttributes.Public, parentType);
            else
                typeBuilder = this.moduleBuilder.DefineType(typeName, TypeAttributes.Public);
            // Registers the unfinished TypeBuilder under typeId before its properties are defined,
            // so a lookup by that id during construction finds it; an empty id, as for service
            // types, skips caching.
            if(!string.IsNullOrEmpty(typeId))
            {
                //缓存
                RuntimeServiceTypeCache.Current.Put(typeId, typeBuilder);
            }
            if (properties != null && properties.Length > 0)
            {
                foreach (var p in properties)
                {
                    var pb = BuildDTOProperty(typeBuilder, p);
                    // Each property gets the attributes from its own definition.
                    pb.SetCustomAttribute(this.BuildAttribute(p.GetAttributeDef()));
                }
            }
            if (attrs != null)
            {
                foreach (var sad in attrs)
                {
                    typeBuilder.SetCustomAttribute(this.BuildAttribute(sad));
                }
            }
            // After CreateType no further members can be added to the type.
            return typeBuilder.CreateType();
        }

        /// <summary>
        /// Emits a field-backed read/write property: for a property named Amount it defines private
        /// field fAmount and public get_Amount and set_Amount, marked SpecialName and HideBySig
        /// like compiler-made accessors.
        /// </summary>
        private PropertyBuilder BuildDTOProperty(TypeBuilder typeBuilder, DTOProperty propDef)
        {
            Type propType = propDef.GetCLRType();

            // Generate private field
            string fieldName = $"f{propDef.Name}";
            FieldBuilder fieldBuilder = typeBuilder.DefineField(fieldName, propType, FieldAttributes.Private);

            // Generate public property
            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(propDef.Name, PropertyAttributes.HasDefault, propType, null);

            // Define getter method
            const MethodAttributes getSetAttr = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
            MethodBuilder getMethodBuilder = typeBuilder.DefineMethod($"get_{propDef.Name}", getSetAttr, propType, Type.EmptyTypes);
            ILGenerator getIL = getMethodBuilder.GetILGenerator();
            // Getter IL: load this, read the field, return it.
            getIL.Emit(OpCodes.Ldarg_0);
            getIL.Emit(OpCodes.Ldfld, fieldBuilder);
            getIL.Emit(OpCodes.Ret);

            // Define setter method
            MethodBuilder setMethodBuilder = typeBuilder.DefineMethod($"set_{propDef.Name}", getSetAttr, null, new Type[] { propType });
            ILGenerator setIL = setMethodBuilder.GetILGenerator();
            // Setter IL: load this and the value argument, store the value into the field, return.
            setIL.Emit(OpCodes.Ldarg_0);
            setIL.Emit(OpCodes.Ldarg_1);
            setIL.Emit(OpCodes.Stfld, fieldBuilder);
            setIL.Emit(OpCodes.Ret);

            // Bind getter and setter to property
            propertyBuilder.SetGetMethod(getMethodBuilder);
            propertyBuilder.SetSetMethod(setMethodBuilder);

            return propertyBuilder;
        }

        /// <summary>
        /// Builds the attribute through its public parameterless constructor, so attribute types
        /// need one; each PropertySettings key must name a public property of the attribute type,
        /// such as ServiceId on DynamicServiceAttribute set to the model's service id.
        /// </summary>
        private CustomAttributeBuilder BuildAttribute(ServiceModelAttrDef def)
        {
            var constructor = def.AttributeType.GetConstructor(new Type[] { });
            if (def.PropertySettings.Count == 0)
                return new CustomAttributeBuilder(constructor, new object[] { });
            var namedProps = from kv in def.PropertySettings
                             select new { P = def.AttributeType.GetProperty(kv.Key), V = kv.Value };
            // Properties and values come from two passes over the same query, giving parallel
            // arrays in PropertySettings order.
            var props = namedProps.Select(p => p.P).ToArray();
            var values = namedProps.Select(p => p.V).ToArray();
            return new CustomAttributeBuilder(constructor, new object[] { }, props, values);
        }
    }
}
