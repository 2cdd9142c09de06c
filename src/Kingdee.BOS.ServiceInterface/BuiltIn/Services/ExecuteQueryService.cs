/*
 * Runs a stored query by finding the controller created earlier for the request's query id and
 * returning its rows in the response.
 */
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.ServiceInterface
{
    public class ExecuteQueryService : QueryService<ExecuteQuery>
    {
        protected override object RunInternal(ExecuteQuery request)
        {
            QueryServiceController queryController = GetControllerById(request.QueryId);
            // The filter, order and Recorders values are passed through unchanged, and each inner
            // list is one row with its values in field order.
            List<List<object>> serviceResult = queryController.ExecuteQuery(this.Context, request.FilterString, request.OrderString, request.Recorders);
            return new ExecuteQueryResponse
            {
                Result = new ExecuteQueryResult
                {
                    ResultData = serviceResult
                }
            };
        }
    }
}
