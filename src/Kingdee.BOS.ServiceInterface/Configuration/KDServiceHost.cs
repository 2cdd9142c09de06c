/*
 * Sets up the ServiceStack host for the web service interface. The base constructor receives a
 * localized service name and the assemblies from GetAllAssemblies. That call runs before the
 * constructor body, so SIConfiguration.AccountId must already be readable when the host is
 * created. The constructor body then adjusts the metadata settings and logging. Configure later
 * adds the authentication plugin, the global response headers and the container registrations that
 * the session factory and auth repository depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Kingdee.BOS;
using Kingdee.BOS.Resource;

using Funq;

using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;

using ServiceStack.WebHost;
using ServiceStack.WebHost.Endpoints;

using ServiceStack.CacheAccess;
using ServiceStack.CacheAccess.Providers;
using ServiceStack.Logging.Support.Logging;


namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 接口服务宿主
    /// </summary>
    public class KDServiceHost:AppHostBase
    {
        private static ServiceStack.Logging.ILog log;
        /// <summary>
        /// Static, so it is initialized before any instance exists; the base constructor call needs
        /// it before the instance constructor body runs.
        /// </summary>
        private static string svcName = ResManager.LoadKDString("K3Cloud服务接口", "002518030015595", Resource.SubSystemType.SC);
        public KDServiceHost()
            : base(svcName, GetAllAssemblies())
        {
            Config.DefaultOperationNamespace = "http://schema.example/servicetypes";
            Config.WsdlServiceNamespace = "http://schema.example/servicetypes";
            Config.DebugMode = true;
            Config.IgnoreFormatsInMetadata.Add("xml");
            Config.IgnoreFormatsInMetadata.Add("jsv");
            Config.IgnoreFormatsInMetadata.Add("csv");

            // The factory must be set before GetLogger, otherwise the logger would come from
            // whichever factory was active earlier.
            ServiceStack.Logging.LogManager.LogFactory = new ConsoleLogFactory();
            log = ServiceStack.Logging.LogManager.GetLogger(typeof(KDServiceHost));
        }

        /// <summary>
        /// 配置服务
        /// </summary>
        /// <param name="container">IOC容器</param>
        public override void Configure(Container container)
        {
            string loginUrl = "~/login.aspx";
            Func<IAuthSession> sessionFactory =
                () =>
                {
                    // Each call of the factory builds a new session object, so no session state is
                    // shared through it.
                    return new AuthUserSession();
                };

            Plugins.Add(
                new AuthFeature(
                sessionFactory,
                new IAuthProvider[] { 
                    new BasicAuthProvider(), 
                    new CredentialsAuthProvider() 
                })
                {
                    // HTML requests that fail authentication are redirected to the login page
                    // instead of getting an error response.
                    HtmlRedirect = loginUrl
                });

            SetConfig(new EndpointHostConfig
            {
                GlobalResponseHeaders = {
                       { "Access-Control-Allow-Origin", "*" },
                       { "Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS" },
                   },
            });

            container.Register<IResourceManager>(new ConfigurationResourceManager());

            //需要提前注册依赖的服务
            container.Register<ICacheClient>(new MemoryCacheClient());
            // Resolving the just-registered client hands the same in-memory cache instance to the
            // session factory, and through it to the auth repository.
            var cache = container.Resolve<ICacheClient>();
            var sFactory = new SessionFactory(cache);
            container.Register<ISessionFactory>(sFactory);
            container.Register<IUserAuthRepository>(new KDAuthRepository(sFactory));
        }

        /// <summary>
        /// 获取当前服务加载的所有程序集
        /// </summary>
        /// <returns></returns>
        private static System.Reflection.Assembly[] GetAllAssemblies()
        {
            List<System.Reflection.Assembly> list = new List<System.Reflection.Assembly>();
            list.Add(typeof(ArrayOfString).Assembly);
            //获取当前服务实现类所在程序集
            list.Add(typeof(KDServiceHost).Assembly);
            //获取属于当前接口宿主的程序集
            list.AddRange(new AccountServiceBuilder().Build(SIConfiguration.AccountId));
            return list.ToArray();
        }
    }
}
