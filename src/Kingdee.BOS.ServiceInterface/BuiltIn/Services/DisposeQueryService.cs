/*
 * Ends a query session. It looks up the controller for the request's query id, removes it from
 * ControllerManager and returns an empty response.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;

namespace Kingdee.BOS.ServiceInterface
{
    public class DisposeQueryService : QueryService<DisposeQuery>
    {
        protected override object RunInternal(DisposeQuery request)
        {
            GetControllerById(request.QueryId);
            ControllerManager.Remove(request.QueryId);
            return new DisposeQueryResponse();
        }
    }
}
