/*
 * Runs one form operation for a web service request against a form view that is built once and
 * reused, then copies any operation errors into the response. Invoke takes a FormControllerProxy
 * from the shared Cache under a key of service id, database id and user name. Building a proxy
 * loads the form metadata, builds the open parameters and initializes the view. Requests that
 * share a proxy are run one at a time under a lock, so the OperationResult read after an operation
 * belongs to that same operation. ServiceModel must be set to a FormServiceModel before Invoke is
 * called.
 */
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.DataEntity.Metadata.Service;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using ServiceStack;
using ServiceStack.CacheAccess;
using System;
using System.Collections.Generic;
using System.Text;

namespace Kingdee.BOS.ServiceInterface
{
    /// <summary>
    /// 表单服务控制器 - 针对具体的业务对象
    /// </summary>
    public class FormServiceController : IServiceController
    {
        public object Invoke(object session, object request)
        {
            // The session passed in must be an ISession, because the application context is read
            // from it on the next line.
            ISession userSession = session as ISession;
            Context ctx = userSession.GetAppContext();
            string fid = (this.ServiceModel as FormServiceModel).FormId;
            // Service "S1" on database "D" for user "u" gives the key "S1|D|u", so every request
            // with those three values works on the same view and the same plugin instances.
            var formController = Cache.Current.GetOrAdd($"{this.ServiceModel.ServiceId}|{ctx.DBId}|{ctx.UserName}", () => {
                //在表单服务里面创建memory cache
                return new FormControllerProxy(ctx, fid);
            });
            string operationId = (this.ServiceModel as FormServiceModel).OperationId;
            // The view and its OperationResult are shared by every request with the same key, so
            // the lock keeps one request's execution and its result read together.
            lock (formController)
            {
                // The response is typed dynamic because its DTO type comes from the service model,
                // so the ResponseStatus and Result members below are resolved at run time.
                dynamic res = formController.View.ExcuteOperation(this.ServiceModel, operationId, request);

                if (formController.View.OperationResult != null)
                {
                    // When the converter gives null, the response is returned exactly as the
                    // operation produced it.
                    var status = ResultConvertor.Convert(formController.View.OperationResult);
                    if (status != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        int i = 0;
                        // Errors are numbered from 1, so two errors log as "[Error1]first" and
                        // "[Error2]second" on separate lines.
                        foreach (var item in status.Errors)
                        {
                            sb.AppendLine($"[Error{++i}]{item.Message}");
                        }
                        Logger.Info("Web Service:", sb.ToString());

                        // Responses with a Result property carry the status inside Result; other
                        // responses carry it directly on themselves.
                        if (res.GetType().GetProperty("Result") != null)
                        {
                            // The descriptor for "Result" supplies the property's type, and a new
                            // instance of it is assigned, so res.Result is not null when the
                            // status is set on it.
                            var propType = ServiceModel.ResponseDTOType["Result"] as DTOComplexProperty;
                            //自动设置除ResponseStatus之外的属性，改变两处的顺序，使设置ResponseStatus同数报错信息能保批，误删
                            propType.SetValue(res, propType.Type.NewInstance());
                            res.Result.ResponseStatus = status;
                        }
                        else
                        {
                            res.ResponseStatus = status;
                        }
                    }
                }
                return res;
            }
        }
        /// <summary>
        /// 服务模型
        /// </summary>
        public DynamicServiceModel ServiceModel { get; set; }



        /// <summary>
        /// 实例缓存
        /// </summary>
        private class Cache : MemoryCache<FormControllerProxy>
        {
            /// <summary>
            /// One static instance serves every FormServiceController in the process, so proxies
            /// outlive a single request.
            /// </summary>
            public static Cache Current
            {
                get
                {
                    return current;
                }
            }

            private static Cache current = new Cache();
        }
        /// <summary>
        /// 表单控制器
        /// </summary>
        private class FormControllerProxy
        {
            /// <summary>
            /// Metadata has to be loaded first because CreateOpenParameter reads it, and the view
            /// can only be initialized after both the parameter and the provider exist. Invoke
            /// relies on the ADDNEW default for the status.
            /// </summary>
            public FormControllerProxy(Context ctx, string fid, OperationStatus status = OperationStatus.ADDNEW)
            {
                this.Context = ctx;
                this.Metadata = MetaDataServiceHelper.GetFormMetaData(ctx, fid);
                //创建动态表单Provider
                this.OpenParameter = this.CreateOpenParameter(ctx, status);
                this.Provider = this.Metadata.BusinessInfo.GetForm().GetFormServiceProvider(true);
                // The view is taken from the provider as IBillWebService, and Invoke calls
                // ExcuteOperation and OperationResult on it.
                this.View = Provider.GetService(typeof(IDynamicFormView)) as IBillWebService;
                View.Initialize(OpenParameter, Provider);
            }
            /// <summary>
            /// 上下文
            /// </summary>
            public Context Context { get; private set; }
            /// <summary>
            /// 视图
            /// </summary>
            public IBillWebService View { get; private set; }
            /// <summary>
            /// 元数据
            /// </summary>
            public FormMetadata Metadata { get; private set; }
            /// <summary>
            /// 资源服务
            /// </summary>
            public IResourceServiceProvider Provider { get; private set; }
            /// <summary>
            /// 打开表单的参数
            /// </summary>
            public DynamicFormOpenParameter OpenParameter { get; private set; }
            /// <summary>
            /// 创建打开表单的参数
            /// </summary>
            /// <param name="ctx"></param>
            /// <param name="status"></param>
            /// <returns></returns>
            private BillOpenParameter CreateOpenParameter(Context ctx, OperationStatus status)
            {
                // The parameter opens the form as a bill with a new page id and the metadata's
                // layout. Bill type and business flow defaults are left null, and the org-change
                // confirmation is turned off. The form's plugins are created once, stored in the
                // parameter and given PreOpenForm, and a cancel from any of them aborts
                // construction with a ServiceInterfaceException.
                Form form = this.Metadata.BusinessInfo.GetForm();
                var param = new BillOpenParameter(form.Id, string.Empty);
                param.Context = ctx;
                param.ServiceName = form.FormServiceName;
                // A fresh GUID gives each proxy its own page id.
                param.PageId = Guid.NewGuid().ToString();
                param.FormMetaData = this.Metadata;
                param.LayoutId = this.Metadata.GetLayoutInfo().Id;
                param.Status = status;
                param.PkValue = null;
                param.CreateFrom = CreateFrom.Default;
                param.ParentId = 0;
                param.GroupId = "";
                //不需要创建单据类型界面
                param.DefaultBillTypeId = null;
                //不需要创建业务流程界面
                param.DefaultBusinessFlowId = null;
                //不用弹出确认是否修改组织框,这两个参数有用
                param.SetCustomParameter("ShowConfirmDialogWhenChangeOrg", false);
                //获取动态表单插件
                List<AbstractDynamicFormPlugIn> list = form.CreateFormPlugIns();
                param.SetCustomParameter(FormConst.PlugIns, list);

                //切入点，打开表单参数赋值之前
                PreOpenFormEventArgs e = new PreOpenFormEventArgs(ctx, param);
                // Every plugin receives the event even after an earlier one has set Cancel,
                // because Cancel is only checked once the loop has finished.
                foreach (AbstractDynamicFormPlugIn item in list)
                {
                    item.PreOpenForm(e);
                }
                if (e.Cancel)
                {
                    throw new ServiceInterfaceException(ResManager.LoadKDString("在插件中，操作被终止？？", "002518030015592", SubSystemType.BASE));
                }

                return param;
            }

            protected bool _disposed = false;
            /// <summary>
            /// Of the proxy's members, only the view is disposed; the other references are just
            /// cleared.
            /// </summary>
            public void Dispose()
            {
                this.Dispose(true);
            }
            private void Dispose(bool disposing)
            {
                // The _disposed flag makes a second call do nothing, so the view is disposed at
                // most once.
                if (!this._disposed)
                {
                    if (disposing)
                    {
                        //清空表单资源
                        if (this.Metadata != null)
                        {
                            this.Metadata = null;
                        }
                        if(this.OpenParameter != null)
                        {
                            this.OpenParameter = null;
                        }
                        if (this.Provider != null)
                        {
                            this.Provider = null;
                        }
                        if (this.View != null)
                        {
                            this.View.Dispose();
                            this.View = null;
                        }
                    }
                    this._disposed = true;
                }
            }
        }
    }
}
