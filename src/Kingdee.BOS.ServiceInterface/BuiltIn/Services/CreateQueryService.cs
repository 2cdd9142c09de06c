/*
 * Registers the request's query model with ControllerManager and returns the new query id together
 * with the model. Later execute and dispose requests find that controller by this id.
 */
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.ServiceInterface
{
    public class CreateQueryService : QueryService<CreateQuery>
    {
        protected override object RunInternal(CreateQuery request)
        {
            string queryId = ControllerManager.CreateQuery(request.Model);
            return new CreateQueryResponse
            {
                Result = { QueryId = queryId, Model = request.Model }
            };
        }
    }
}
