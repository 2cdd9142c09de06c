// Plain stand-in of the K3Cloud BOS platform, written for this project: the context, configuration, sign-in types,
// resources and small utilities that the service interface calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web.Configuration;
using Newtonsoft.Json;

namespace Kingdee.BOS
{
    /// <summary>The signed-in user's context in one data center</summary>
    public class Context
    {
        public enum DataBaseCategory
        {
            Central
        }

        public string DBId { get; set; }

        public string UserName { get; set; }

        public WebType ServiceType { get; set; }
    }

    public enum WebType
    {
        SS
    }

    public class KDConfiguration
    {
        private static readonly KDConfiguration current = new KDConfiguration();

        private readonly Lazy<System.Configuration.Configuration> commonConfiguration =
            new Lazy<System.Configuration.Configuration>(() => WebConfigurationManager.OpenWebConfiguration("~"));

        public static KDConfiguration Current
        {
            get { return current; }
        }

        /// <summary>The site's Web.config</summary>
        public System.Configuration.Configuration CommonConfiguration
        {
            get { return commonConfiguration.Value; }
        }
    }

    public class KDException : Exception
    {
        public KDException(string code, string message)
            : base(message)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }

    /// <summary>Argument guards</summary>
    public static class G
    {
        public static void NotNull(object value, string message)
        {
            if (value == null)
                throw new KDException("NotNull", message);
        }

        public static void AtLeastOne(string name, ICollection values)
        {
            if (values == null || values.Count == 0)
                throw new KDException("AtLeastOne", name + " needs at least one item");
        }
    }

    /// <summary>Types by their assembly-qualified names</summary>
    public static class TypesContainer
    {
        private static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        public static Type GetOrRegister(string typeName)
        {
            return types.GetOrAdd(typeName, name => Type.GetType(name));
        }
    }
}

namespace Kingdee.BOS.Resource
{
    public enum SubSystemType
    {
        BASE,
        BOS,
        SC,
        SI
    }

    public static class ResManager
    {
        /// <summary>The text in the current language: here always the text given</summary>
        public static string LoadKDString(string text, string resourceId, SubSystemType subSystem)
        {
            return text;
        }
    }
}

namespace Kingdee.BOS.Util
{
    public static class ConfidentialDataSecurityUtil
    {
        /// <summary>One-way: the SHA-256 of the text, in base64</summary>
        public static string CipherText(string plainText)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(plainText ?? "")));
            }
        }
    }
}

namespace Kingdee.BOS.JSON
{
    public static class KDObjectConverter
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}

namespace Kingdee.BOS.Log
{
    public static class Logger
    {
        /// <summary>
        /// Writes to the console in this stub, where the platform's logger writes to its log files.
        /// </summary>
        public static void Info(string title, string message)
        {
            Console.WriteLine("[{0}] {1}", title, message);
        }
    }
}

namespace Kingdee.BOS.Performance.Common
{
    public class PerformanceContext
    {
        public static PerformanceContext Create()
        {
            return new PerformanceContext();
        }

        public string UserTransactionId { get; set; }
    }
}

namespace Kingdee.BOS.Authentication
{
    public enum AuthenticationType
    {
        UserLogin
    }

    public class KDIdentity : IIdentity
    {
        public KDIdentity(string userName)
        {
            UserName = userName;
        }

        public string AccountId { get; set; }

        public string UserName { get; private set; }

        public string Name
        {
            get { return UserName; }
        }

        string IIdentity.AuthenticationType
        {
            get { return "Kingdee"; }
        }

        public bool IsAuthenticated { get; set; }
    }

    public class LoginInfo
    {
        public string AcctID { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public int Lcid { get; set; }

        public AuthenticationType AuthenticateType { get; set; }

        public bool PasswordIsEncrypted { get; set; }
    }

    public class LoginResult
    {
        public bool IsSuccessByAPI { get; set; }

        public string Message { get; set; }

        public Context Context { get; set; }
    }
}
