// Replacement of ServiceStack v3, written for this project: the error status of a response, and the other
// small types the host names (resource manager, logging).
using System;
using System.Collections.Generic;

namespace ServiceStack.ServiceInterface.ServiceModel
{
    public class ResponseStatus
    {
        public string ErrorCode { get; set; }

        public string Message { get; set; }

        public string StackTrace { get; set; }

        public List<ResponseError> Errors { get; set; }
    }

    /// <summary>
    /// This stub's ResponseError carries only a message; ServiceStack's also has ErrorCode and
    /// FieldName.
    /// </summary>
    public class ResponseError
    {
        public string Message { get; set; }
    }

    public class ArrayOfString : List<string>
    {
    }
}

namespace ServiceStack.Configuration
{
    public interface IResourceManager
    {
    }

    public class ConfigurationResourceManager : IResourceManager
    {
    }
}

namespace ServiceStack.Logging
{
    public interface ILog
    {
    }

    public interface ILogFactory
    {
        ILog GetLogger(Type type);
    }

    public static class LogManager
    {
        public static ILogFactory LogFactory { get; set; }

        public static ILog GetLogger(Type type)
        {
            return LogFactory.GetLogger(type);
        }
    }
}

namespace ServiceStack.Logging.Support.Logging
{
    public class ConsoleLogFactory : ILogFactory
    {
        public ILog GetLogger(Type type)
        {
            return new ConsoleLog();
        }

        private class ConsoleLog : ILog
        {
        }
    }
}
