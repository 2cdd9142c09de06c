/*
 * Holds DTO type definitions keyed by name and can compile all of them into one dynamic assembly.
 * GlobalDTOTypes is such a collection, pre-seeded with the types from DTOType.CreateEnumType and
 * DTOType.CreateMLType.
 */
using Kingdee.BOS.DataEntity.Metadata.Service;
using Kingdee.BOS.ServiceHelper;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Kingdee.BOS.ServiceInterface
{
    public class DTOTypeCollection : IEnumerable<DTOType>
    {
        private Dictionary<string, DTOType> dtoTypes = new Dictionary<string, DTOType>();

        public DTOType this[string fulltypeName]
        {
            // Reading a name that is not present throws KeyNotFoundException, and setting an
            // existing name replaces its entry.
            get { return dtoTypes[fulltypeName]; }
            set { dtoTypes[fulltypeName] = value; }
        }

        public void Add(DTOType dt)
        {
            // Adding a second type with the same FullTypeName replaces the first rather than
            // failing.
            this[dt.FullTypeName] = dt;
        }

        public IEnumerator<DTOType> GetEnumerator()
        {
            return dtoTypes.Values.GetEnumerator();
        }

        public Assembly BuildAssembly()
        {
            // Every stored type goes into one new assembly under a fixed name, and a new builder
            // is created on each call.
            DynamicServiceBuilder builder = new DynamicServiceBuilder("Kingdee.BOS.ServiceInterface.Temp.GlobalTypes");
            builder.BuildDTOTypes(dtoTypes.Values.ToArray());
            return builder.CurrentAssembly;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GlobalDTOTypes : DTOTypeCollection
    {
        public GlobalDTOTypes()
        {
            this.EnumType = DTOType.CreateEnumType();
            this.MLType = DTOType.CreateMLType();
        }

        /// <summary>
        /// These properties use the fixed keys EnumType and MLType, not the stored type's
        /// FullTypeName.
        /// </summary>
        public DTOType EnumType
        {
            get { return this["EnumType"]; }
            set { this["EnumType"] = value; }
        }

        public DTOType MLType
        {
            get { return this["MLType"]; }
            set { this["MLType"] = value; }
        }
    }

}
