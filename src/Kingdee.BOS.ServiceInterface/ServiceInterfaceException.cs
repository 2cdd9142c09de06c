using System;

using Kingdee.BOS.Resource;
using System.ServiceModel;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// Web服务接口错误异常
    /// </summary>
    public class ServiceInterfaceException : FaultException
    {
        /// <summary>
        /// 异常构造函数
        /// </summary>
        /// <param name="msg"></param>
        public ServiceInterfaceException(string msg)
            : base(msg)
        { }

        /// <summary>
        /// 构造异常
        /// </summary>
        /// <param name="msg">错误消息</param>
        /// <param name="code">错误代码</param>
        public ServiceInterfaceException(string msg, string code)
            : base(msg, new FaultCode(code))
        { }

        /// <summary>
        /// 构造异常
        /// </summary>
        /// <param name="msg">错误消息</param>
        /// <param name="code">错误代码</param>
        /// <param name="ex">内部异常</param>
        public ServiceInterfaceException(string msg, string code, Exception ex)
            : this(msg, code)
        {
        }
    }
}
