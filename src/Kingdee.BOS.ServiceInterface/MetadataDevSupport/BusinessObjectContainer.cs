/*
 * A process-wide cache of form metadata keyed by form id, reached through the single Current
 * instance created once by the private constructor.
 */
using ServiceStack.CacheAccess;
using System.Collections.Concurrent;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.ServiceInterface
{
    public class BusinessObjectContainer
    {
        public FormMetadata this[string fid]
        {
            get
            {
                FormMetadata meta = null;
                // On a miss, metadata is loaded with the central data-center context of
                // SIConfiguration.AccountId. Two threads that miss together may both load;
                // AddOrUpdate keeps whichever stores last, and each caller returns its own loaded
                // object.
                if(!metaObjects.TryGetValue(fid,out meta))
                {
                    meta = MetaDataServiceHelper.GetFormMetaData(DataCenterService.GetDataCenterContext(Context.DataBaseCategory.Central, SIConfiguration.AccountId), fid);
                    metaObjects.AddOrUpdate(fid, meta, (k, v) =>
                    {
                        return meta;
                    });
                }
                return meta;
            }
        }

        private BusinessObjectContainer() { }

        private ConcurrentDictionary<string, FormMetadata> metaObjects =
            new ConcurrentDictionary<string, FormMetadata>();

        public static BusinessObjectContainer Current
        {
            get { return current; }
        }
        private static BusinessObjectContainer current = new BusinessObjectContainer();
    }
}
