// Replacement of ServiceStack v3, written for this project: the application host, its config and plug-ins.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using Funq;
using ServiceStack.ServiceInterface;

namespace ServiceStack.WebHost.Endpoints
{
    public interface IPlugin
    {
        void Register(AppHostBase appHost);
    }

    public class EndpointHostConfig
    {
        internal static EndpointHostConfig Instance;

        /// <summary>A new config starts from the one in force, so SetConfig changes only what it sets.</summary>
        public EndpointHostConfig()
        {
            GlobalResponseHeaders = new Dictionary<string, string>();
            IgnoreFormatsInMetadata = new HashSet<string>();
            if (Instance == null)
                return;
            DefaultOperationNamespace = Instance.DefaultOperationNamespace;
            WsdlServiceNamespace = Instance.WsdlServiceNamespace;
            DebugMode = Instance.DebugMode;
            IgnoreFormatsInMetadata.UnionWith(Instance.IgnoreFormatsInMetadata);
            foreach (var header in Instance.GlobalResponseHeaders)
                GlobalResponseHeaders[header.Key] = header.Value;
        }

        public string DefaultOperationNamespace { get; set; }

        public string WsdlServiceNamespace { get; set; }

        public bool DebugMode { get; set; }

        public HashSet<string> IgnoreFormatsInMetadata { get; private set; }

        public Dictionary<string, string> GlobalResponseHeaders { get; private set; }
    }

    public abstract class AppHostBase
    {
        internal static AppHostBase Instance;

        /// <summary>Services by the name of their request type</summary>
        internal readonly Dictionary<string, Type> ServiceTypes = new Dictionary<string, Type>();

        /// <summary>Handlers of other paths, such as /auth/credentials: each gives the response</summary>
        internal readonly Dictionary<string, Func<HttpContext, object>> Routes = new Dictionary<string, Func<HttpContext, object>>();

        private readonly Container container = new Container();

        /// <summary>
        /// The serviceName argument is ignored in this stub, unlike ServiceStack, which keeps it in
        /// the config as the service name.
        /// </summary>
        protected AppHostBase(string serviceName, params Assembly[] assembliesWithServices)
        {
            EndpointHostConfig.Instance = null;
            Config = EndpointHostConfig.Instance = new EndpointHostConfig();
            Plugins = new List<IPlugin>();
            foreach (Assembly assembly in assembliesWithServices)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    Type requestType = RequestTypeOf(type);
                    if (requestType != null && !type.IsAbstract && !type.IsGenericTypeDefinition)
                        ServiceTypes[requestType.Name] = type;
                }
            }
        }

        public EndpointHostConfig Config { get; private set; }

        public List<IPlugin> Plugins { get; private set; }

        public abstract void Configure(Container container);

        public void SetConfig(EndpointHostConfig config)
        {
            Config = EndpointHostConfig.Instance = config;
        }

        public void Init()
        {
            Instance = this;
            Configure(container);
            foreach (IPlugin plugin in Plugins)
                plugin.Register(this);
        }

        internal static T Resolve<T>()
        {
            return Instance.container.Resolve<T>();
        }

        /// <summary>T of the ServiceBase&lt;T&gt; that the type derives from, or null</summary>
        internal static Type RequestTypeOf(Type serviceType)
        {
            for (Type t = serviceType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ServiceBase<>))
                    return t.GetGenericArguments()[0];
            }
            return null;
        }
    }
}
