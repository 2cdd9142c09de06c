/*
 * Exposes three site settings of the web service interface as static properties. Each property
 * reads and writes an appSettings entry of the common configuration under a fixed key. Every
 * access goes through KDConfiguration.Current anew, so no value is cached here and a changed
 * setting is seen on the next read.
 */
using Kingdee.BOS;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// Web服务接口配置类
    /// </summary>
    public class SIConfiguration
    {
        private static string accountIdKey="SISiteAccount";
        private static string sitenameKey = "SISiteName";
        private static string siteurlKey = "SISiteUrl";

        /// <summary>
        /// 数据中心标识
        /// </summary>
        public static string AccountId
        {
            get
            {
                // KDServiceHost reads this value when it gathers assemblies, so it decides which
                // data center's services are hosted.
                return KDConfiguration.Current.CommonConfiguration.AppSettings.Settings[accountIdKey].Value;
            }
            set
            {
                KDConfiguration.Current.CommonConfiguration.AppSettings.Settings[accountIdKey].Value = value;
            }
        }

        /// <summary>
        /// Web服务站点名称
        /// </summary>
        public static string SISiteName
        {
            get
            {
                return KDConfiguration.Current.CommonConfiguration.AppSettings.Settings[sitenameKey].Value;
            }
            set
            {
                KDConfiguration.Current.CommonConfiguration.AppSettings.Settings[sitenameKey].Value = value;
            }
        }

        /// <summary>
        /// Web服务站点地址
        /// </summary>
        public static string SISiteUrl
        {
            get
            {
                return KDConfiguration.Current.CommonConfiguration.AppSettings.Settings[siteurlKey].Value;
            }
            set
            {
                KDConfiguration.Current.CommonConfiguration.AppSettings.Settings[siteurlKey].Value = value;
            }
        }
    }
}
