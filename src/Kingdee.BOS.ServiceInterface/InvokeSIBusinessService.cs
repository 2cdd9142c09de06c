/*
 * Creates and runs a custom business service named in the request as "TypeName,AssemblyName". It
 * loads the assembly, requires that the type implements ICustomBusinessService, and caches the
 * resolved Type by type name. Each call creates a new instance and wraps the result of its Invoke
 * in a CustomBusinessServiceResponse.
 */
using System;
using System.Collections.Concurrent;
using ServiceStack;
using System.Reflection;

namespace Kingdee.BOS.ServiceInterface
{
    public class InvokeSIBusinessService : SIService<CustomBusinessService>
    {
        protected override object RunInternal(CustomBusinessService request)
        {
            // "A.B.Svc,A.B" splits into type name "A.B.Svc" and assembly "A.B", so the value must
            // contain a comma.
            var invoker = request.Type.Trim().Split(new string[] { "," }, StringSplitOptions.None);
            string typeName = invoker[0];
            string assemblyName = invoker[1];
            Type type = null;

            // Only the type name is the cache key, so an entry is reused whatever assembly later
            // requests name.
            if (!TypeCache.TryGetValue(typeName, out type) && type == null)
            {
                Assembly assembly = Assembly.Load(assemblyName);
                type = assembly.GetType(typeName);
                //判断类有没有继承接口ICustomBusinessService，做个简单的安全校验
                if (!typeof(ICustomBusinessService).IsAssignableFrom(type))
                {
                    throw new Exception("Error");
                }
                TypeCache[typeName] = type;
            }

            // The instance is not cached, so each call gets a fresh object, which needs a public
            // parameterless constructor.
            object cbService = Activator.CreateInstance(type);

            //调用此方法
            var result = (cbService as ICustomBusinessService).Invoke(request.Parameters);

            return new CustomBusinessServiceResponse()
            {
                Result = new CustomBusinessServiceResult()
                {
                    Result = result
                }
            };
        }

        private static ConcurrentDictionary<string, Type> TypeCache = new ConcurrentDictionary<string, Type>();
    }
}
