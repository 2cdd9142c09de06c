/*
 * Builds the dynamic service assemblies for one account. It loads every service model defined in
 * that account's central data center, emits a type for each into one stub assembly, and returns
 * two assemblies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS.Core.DynamicService;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.ServiceInterface
{
    public class AccountServiceBuilder
    {
        public string AssemblyName { get; private set; }

        public string AssemblyNamespace { get; private set; }

        public string ServiceNamespace { get; private set; }

        public Assembly[] Build(string acctId)
        {
            List<Assembly> assemblies = new List<Assembly>();

            string assemblyName = "Kingdee.BOS.ServiceInterface.DynamicServiceStub";
            DynamicServiceBuilder builder = new DynamicServiceBuilder(assemblyName);

            Kingdee.BOS.Context ctx = Kingdee.BOS.ServiceHelper.DataCenterService.GetDataCenterContext(Kingdee.BOS.Context.DataBaseCategory.Central, acctId);
            var serviceTypeOpers = DynamicServiceModelManager.Current.GetAll(ctx);
            foreach (var svcTypeOper in serviceTypeOpers)
            {
                builder.BuildServiceType(svcTypeOper);
            }

            // The global DTO assembly is built only after all service types have been built. It
            // comes first in the returned array, and the service stub assembly comes second.
            assemblies.Add(DynamicServiceModelManager.Current.GlobalDTOTypes.BuildAssembly());
            assemblies.Add(builder.CurrentAssembly);

            return assemblies.ToArray();
        }
    }
}
