// Replacement of ServiceStack v3, written for this project: the service base class and [Authenticate].
using System;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints;

namespace ServiceStack.ServiceHost
{
    [Flags]
    public enum ApplyTo
    {
        Get = 1,
        Post = 2,
        Put = 4,
        Delete = 8,
        All = Get | Post | Put | Delete
    }
}

namespace ServiceStack.ServiceInterface
{
    /// <summary>What the handler calls: runs a service on its request</summary>
    internal interface IService
    {
        object Execute(object request);
    }

    public abstract class ServiceBase<TRequest> : IService
    {
        protected abstract object Run(TRequest request);

        /// <summary>The client's session (its ss-id cookie), from the registered ISessionFactory</summary>
        protected ISession Session
        {
            get { return AppHostBase.Resolve<ISessionFactory>().GetOrCreateSession(); }
        }

        object IService.Execute(object request)
        {
            return Run((TRequest)request);
        }
    }

    /// <summary>Refuses a client that isn't signed in, for the verbs it applies to</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class AuthenticateAttribute : Attribute
    {
        public AuthenticateAttribute()
            : this(ApplyTo.All)
        {
        }

        public AuthenticateAttribute(ApplyTo applyTo)
        {
            ApplyTo = applyTo;
        }

        public ApplyTo ApplyTo { get; private set; }
    }
}
