/*
 * Loads the form metadata for the requested form id and turns it into a FormObjectModel listing
 * the head entity, sub-head entities and entry entities with their fields. ConvertMeta walks the
 * business entities twice: the first pass sorts them into those groups, and the second hangs each
 * sub-entry under its parent entry. ConvertField builds each entity's field list ordered by tab
 * index and appends a key field when none is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.ServiceInterface
{
    public class GetFormModelService : SIService<GetFormModel>
    {
        protected override object RunInternal(GetFormModel request)
        {
            string formId = request.FormId;
            FormMetadata meta = MetaDataServiceHelper.GetFormMetaData(this.Context, formId);
            FormObjectModel model = this.ConvertMeta(meta);
            return new GetFormModelResponse
            {
                Result = new GetFormModelResult
                {
                    Model = model
                }
            };
        }

        private FormObjectModel ConvertMeta(FormMetadata metaData)
        {
            FormObjectModel modelData = new FormObjectModel
            {
                FormId = metaData.Id
            };
            // Both collections are created up front, so they are empty rather than null when the
            // form has no sub-head or entry entities.
            modelData.SubHeadEntities = new EntityInfoCollection<HeadEntityInfo>();
            modelData.EntryEntities = new EntityInfoCollection<EntryEntityInfo>();
            foreach (Entity entity in metaData.BusinessInfo.Entrys)
            {
                // There is only one HeadEntity slot, so if several head entities appear, the last
                // one seen wins. Entities of other kinds are not handled in this pass.
                if (entity is HeadEntity)
                {
                    modelData.HeadEntity = new HeadEntityInfo
                    {
                        EntityKey = entity.Key,
                        FriendlyName = entity.Name,
                        Fields = ConvertField(entity)
                    };
                }
                else if (entity is SubHeadEntity)
                {
                    modelData.SubHeadEntities.Add(new HeadEntityInfo
                    {
                        EntityKey = entity.Key,
                        FriendlyName = entity.Name,
                        Fields = ConvertField(entity)
                    });
                }
                else if (entity is EntryEntity)
                {
                    // Children starts empty so that the sub-entry pass below can append to it.
                    modelData.EntryEntities.Add(new EntryEntityInfo
                    {
                        EntityKey = entity.Key,
                        FriendlyName = entity.Name,
                        Fields = ConvertField(entity),
                        Children = new EntityInfoCollection<EntryEntityInfo>()
                    });
                }
            }

            //子分录
            List<Entity> subEntries = metaData.BusinessInfo.Entrys.Where(et => et is SubEntryEntity).ToList();
            // This pass runs after every entry has been added, so a parent is found wherever it
            // sits in Entrys. The key match ignores case and takes the first hit.
            foreach (var entity in subEntries)
            {
                EntryEntityInfo parentEntry = modelData.EntryEntities
                    .Where(p => p.EntityKey.Equals((entity as SubEntryEntity).ParentEntity.Key, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();
                parentEntry.Children.Add(new EntryEntityInfo
                {
                    EntityKey = entity.Key,
                    FriendlyName = entity.Name,
                    Fields = ConvertField(entity)
                });
            }

            return modelData;
        }

        private FieldInfoCollection ConvertField(Entity entity)
        {
            FieldInfoCollection fiCol = new FieldInfoCollection();
            // An entity without fields returns an empty collection and gets no added key field.
            if (entity.Fields.Count == 0)
            {
                return fiCol;
            }
            List<Field> fieldTemps = new List<Field>();
            fieldTemps.AddRange(entity.Fields);

            // The sort works on a copy, so the entity's own Fields order is untouched. Fields are
            // sorted by ascending tab index, so Tabindex 3, 1, 2 comes out as 1, 2, 3. List.Sort
            // is not stable, so ties may come out in any order.
            fieldTemps.Sort(delegate (Field x, Field y) { return x.Tabindex.CompareTo(y.Tabindex); });

            foreach (Field f in fieldTemps)
            {
                // FieldTypeCode is the numeric TypeCode of the field's property type; for example,
                // a string property gives 18.
                FieldInfo fi = new FieldInfo()
                {
                    FieldKey = f.Key,
                    FriendlyName = f.Name,
                    FieldTypeCode = (int)Type.GetTypeCode(f.GetPropertyType()),
                    ElementType = f.ElementType,
                    MustInput = f.MustInput
                };
                fiCol.Add(fi);
            }
            // When no field uses the entity's EntryPkFieldName, a key field is appended after the
            // sorted fields. It is named from the entity name plus localized resource text and
            // typed by PkFieldType, and its ElementType and MustInput keep their defaults.
            if (!fiCol.Contains(entity.EntryPkFieldName))
            {
                FieldInfo fi = new FieldInfo()
                {
                    FieldKey = entity.EntryPkFieldName,
                    FriendlyName = entity.Name + ResManager.LoadKDString("主键",
                        "002518030022882",
                        SubSystemType.BOS),
                    FieldTypeCode = (int)Type.GetTypeCode(entity.PkFieldType)
                };
                fiCol.Add(fi);
            }
            return fiCol;
        }
    }
}
