/*
 * Turns a failed operation result into a ServiceStack ResponseStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm;
using ServiceStack.ServiceInterface.ServiceModel;

namespace Kingdee.BOS.ServiceInterface
{
    public static class ResultConvertor
    {
        public static ResponseStatus Convert(IOperationResult result)
        {
            // Returns null when there is nothing to report, meaning there is no result or the
            // result succeeded.
            if (result == null || result.IsSuccess)
                return null;

            ResponseStatus status = new ResponseStatus();
            status.Errors = new List<ResponseError>();

            status.Errors.AddRange(result
                .ValidationErrors
                .Select(p => new ResponseError { Message = p.Message }));

            // Validation messages come first, then the messages of failed operate results. A
            // failed result with neither still yields an empty error list with code 500.
            status.Errors.AddRange(result
                .OperateResult
                .Where(p => !p.SuccessStatus)
                .Select(p => new ResponseError { Message = p.Message }));

            status.ErrorCode = "500";
            return status;
        }

    }
}
