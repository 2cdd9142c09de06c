/*
 * Runs a query against the form named by QueryModel and returns the rows as plain value lists.
 * QueryModel must be set before ExecuteQuery is called.
 */
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceInterface;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.ServiceInterface
{
    public class QueryServiceController
    {
 
        /// <summary>
        /// QueryService元模型
        /// </summary>
        internal QueryObjectModel QueryModel { get; set; }

        public List<List<object>> ExecuteQuery(Context ctx, string filterstring, string orderstring, RecordersNumber recordersNumber)
        {
            List<List<object>> result = new List<List<object>>();
            // These keys fix both the selected columns and the order of values in every returned
            // row.
            string[] fieldKeys = (from f in this.QueryModel.GetAllFields() select f.FieldKey).ToArray();

            //构造SQL的Context对象
            var sqlContext = new QueryBuilderParemeter();
            sqlContext.FormId = this.QueryModel.FormId;
            sqlContext.SelectItems = SelectorItemInfo.CreateItems(fieldKeys);
            // The filter and order strings are passed to the query builder exactly as received.
            sqlContext.FilterClauseWihtKey = filterstring;
            sqlContext.OrderByClauseWihtKey = orderstring;

            DynamicObjectCollection resultCollection = QueryServiceHelper.GetDynamicObjectCollection(ctx, sqlContext);

            // Each row becomes a list in fieldKeys order; for example, keys [FNumber, FName] give
            // [row[FNumber], row[FName]]. An empty result gives an empty outer list.
            foreach (var item in resultCollection)
            {
                List<object> record = new List<object>();
                foreach (var key in fieldKeys)
                {
                    record.Add(item[key]);
                }
                result.Add(record);
            }

            return result;
        }
    }
}
