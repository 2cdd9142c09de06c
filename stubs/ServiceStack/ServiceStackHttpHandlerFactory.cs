// Replacement of ServiceStack v3, written for this project: the ASP.NET handler that Web.config maps every path to.
// It routes POST/GET /json/reply/{RequestName} to the service of that request type and the host's other routes,
// signs in by Basic, applies [Authenticate], and writes responses and errors as JSON.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceStack.CacheAccess;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.Auth;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ServiceStack.WebHost.Endpoints
{
    public class ServiceStackHttpHandlerFactory : IHttpHandlerFactory
    {
        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            return new ServiceStackHttpHandler();
        }

        public void ReleaseHandler(IHttpHandler handler)
        {
        }
    }

    /// <summary>An answer other than 200, with the error code and message it carries</summary>
    internal class HttpError : Exception
    {
        public HttpError(int status, string errorCode, string message)
            : base(message)
        {
            Status = status;
            ErrorCode = errorCode;
        }

        public int Status { get; private set; }

        public string ErrorCode { get; private set; }
    }

    internal class ServiceStackHttpHandler : IHttpHandler
    {
        private const string JsonReply = "/json/reply/";

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            AppHostBase host = AppHostBase.Instance;
            foreach (var header in host.Config.GlobalResponseHeaders)
                context.Response.AddHeader(header.Key, header.Value);
            try
            {
                string path = context.Request.AppRelativeCurrentExecutionFilePath.Substring(1);
                Func<HttpContext, object> route;
                object response;
                // Besides the host's routes, only /json/reply/ is served here; ServiceStack also
                // answers in other formats, such as XML, and on routes declared for request types.
                if (host.Routes.TryGetValue(path, out route))
                    response = route(context);
                else if (path.StartsWith(JsonReply, StringComparison.OrdinalIgnoreCase))
                    response = Reply(host, context, path.Substring(JsonReply.Length));
                else
                    throw new HttpError(404, "NotFound", "No service at " + path);
                if (response != null)
                    Write(context, 200, response);
            }
            catch (HttpError e)
            {
                Write(context, e.Status, new { ResponseStatus = new ResponseStatus { ErrorCode = e.ErrorCode, Message = e.Message } });
            }
            catch (Exception e)
            {
                // Any exception other than HttpError answers 500 in this stub; ServiceStack maps
                // some kinds to other codes, such as ArgumentException to 400.
                Write(context, 500, new
                {
                    ResponseStatus = new ResponseStatus
                    {
                        ErrorCode = e.GetType().Name,
                        Message = e.Message,
                        StackTrace = host.Config.DebugMode ? e.StackTrace : null
                    }
                });
            }
        }

        /// <summary>Runs the service of the named request type; null when the client was redirected</summary>
        private static object Reply(AppHostBase host, HttpContext context, string requestName)
        {
            Type serviceType;
            if (!host.ServiceTypes.TryGetValue(requestName, out serviceType))
                throw new HttpError(404, "NotFound", "Unknown request " + requestName);

            AuthFeature authFeature = host.Plugins.OfType<AuthFeature>().FirstOrDefault();
            string authorization = context.Request.Headers["Authorization"];
            if (authFeature != null && authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                authFeature.SignIn(authFeature.Providers.OfType<BasicAuthProvider>().First(), context);

            var authenticate = (AuthenticateAttribute)Attribute.GetCustomAttribute(serviceType, typeof(AuthenticateAttribute));
            ApplyTo verb;
            if (!Enum.TryParse(context.Request.HttpMethod, true, out verb) || !Enum.IsDefined(typeof(ApplyTo), verb))
                verb = ApplyTo.All;
            if (authenticate != null && (authenticate.ApplyTo & verb) != 0
                && !AuthFeature.IsAuthenticated(AppHostBase.Resolve<ISessionFactory>().GetOrCreateSession()))
            {
                string accept = context.Request.Headers["Accept"] ?? "";
                if (authFeature == null || authFeature.HtmlRedirect == null || !accept.Contains("text/html"))
                    throw new HttpError(401, "Unauthorized", "Not authenticated");
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = VirtualPathUtility.ToAbsolute(authFeature.HtmlRedirect);
                return null;
            }

            Type requestType = AppHostBase.RequestTypeOf(serviceType);
            object request;
            if (context.Request.HttpMethod == "GET")
            {
                var fields = new JObject();
                foreach (string key in context.Request.QueryString.AllKeys.Where(k => k != null))
                    fields[key] = context.Request.QueryString[key];
                request = fields.ToObject(requestType);
            }
            else
            {
                // A POST body is read only as JSON here; ServiceStack also binds form-encoded
                // bodies to the request type.
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                request = JsonConvert.DeserializeObject(body, requestType) ?? Activator.CreateInstance(requestType);
            }
            var service = (IService)Activator.CreateInstance(serviceType);
            return service.Execute(request);
        }

        private static void Write(HttpContext context, int status, object response)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.Write(JsonConvert.SerializeObject(response, Settings));
        }
    }
}
