/*
 * Converts ERP entities, their typed properties and export data between the client model in
 * MelnoTec.ERP.Connection and the ServerV2 model, with one TypeMapperBase subclass for each
 * direction and type pair. Every Map except the two property mappers returns null for a null
 * source. The rest copies scalar members directly and sends enums, dictionaries, nested objects
 * and list elements back through the IMapper it receives, so the mapper for each nested pair
 * handles it. The entity mappers fill everything else in an object initializer and then call
 * AfterMapping to supply Properties. Property values go to the server as text and come back as a
 * typed client subclass chosen by the storage type.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Properties is excluded from generated mapping because its element type differs per side and
    /// is filled in AfterMapping.
    /// </summary>
    [GeneratedMapper(typeof(ERPEntity), typeof(MelnoTec.ERP.Connection.ServerV2.ERPEntity), IgnoredMembers = new[] { nameof(ERPEntity.Properties) })]
    internal class ERPEntityMapper : TypeMapperBase<ERPEntity, MelnoTec.ERP.Connection.ServerV2.ERPEntity>
    {
        // Only Map below calls this, after its null check, so source is never null here. The
        // result is an array, while the opposite direction builds an ObservableCollection.
        private void AfterMapping(ERPEntity source, MelnoTec.ERP.Connection.ServerV2.ERPEntity destination, IMapper mapper)
        {
            // A null Properties list stays null; each element goes through
            // ERPEntityPropertyMapper1 to pick its value encoding.
            destination.Properties = source.Properties?.Select(p => mapper.Map<ERPEntityPropertyBase, ERPEntityProperty>(p)).ToArray();
        }

        // Copies every scalar member one to one and converts the State and ReferenceState enums
        // through the mapper. Properties is left out of the initializer and set by AfterMapping.
        protected override global::MelnoTec.ERP.Connection.ServerV2.ERPEntity Map(global::MelnoTec.ERP.Connection.ERPEntity source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            var result = new global::MelnoTec.ERP.Connection.ServerV2.ERPEntity
            {
                // Values are assigned directly, so any reference-typed member ends up shared
                // between the source and the new object rather than duplicated.
                __PrivateData = source.__PrivateData,
                Id = source.Id,
                Created = source.Created,
                CreatedBy = source.CreatedBy,
                CreatedByDisplay = source.CreatedByDisplay,
                CreatedOnBehalfOf = source.CreatedOnBehalfOf,
                CreatedOnBehalfOfDisplay = source.CreatedOnBehalfOfDisplay,
                ExtendedInfo = source.ExtendedInfo,
                Modified = source.Modified,
                ModifiedBy = source.ModifiedBy,
                ModifiedByDisplay = source.ModifiedByDisplay,
                ModifiedOnBehalfOf = source.ModifiedOnBehalfOf,
                ModifiedOnBehalfOfDisplay = source.ModifiedOnBehalfOfDisplay,
                Archived = source.Archived,
                ArchivedBy = source.ArchivedBy,
                ArchivedByDisplay = source.ArchivedByDisplay,
                ArchivedOnBehalfOf = source.ArchivedOnBehalfOf,
                ArchivedOnBehalfOfDisplay = source.ArchivedOnBehalfOfDisplay,
                ExpirationDate = source.ExpirationDate,
                State = mapper.Map<global::MelnoTec.ERP.Connection.EntityState, global::MelnoTec.ERP.Connection.ServerV2.EntityState>(source.State),
                ActionReference = source.ActionReference,
                ReferenceState = mapper.Map<global::MelnoTec.ERP.Connection.EntityRefenceState, global::MelnoTec.ERP.Connection.ServerV2.EntityRefenceState>(source.ReferenceState),
                ReferenceChangeReference = source.ReferenceChangeReference,
                LockedBy = source.LockedBy,
            };
            // The initializer never sets Properties, so without this call the server entity would
            // carry no properties at all.
            AfterMapping(source, result, mapper);
            return result;
        }
    }

    /// <summary>
    /// Properties is excluded again, because the client side holds ERPEntityPropertyBase elements
    /// in an ObservableCollection while the server side holds ERPEntityProperty elements.
    /// </summary>
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPEntity), typeof(ERPEntity), IgnoredMembers = new[] { nameof(ERPEntity.Properties) })]
    internal class ERPEntityMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPEntity, ERPEntity>
    {
        // Each server property is turned into a typed client subclass through the
        // ERPEntityProperty to ERPEntityPropertyBase pair. For example, a server list of three
        // properties with one of storage type Undefined gives a collection of three with null in
        // that slot.
        private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.ERPEntity source, ERPEntity destination, IMapper mapper)
        {
            // Null is kept as null instead of an empty collection so the absence of properties
            // survives the round trip.
            if (source.Properties == null)
            {
                destination.Properties = null;
                return;
            }
            // The ObservableCollection constructor enumerates the projection at once, so every
            // element mapping runs here and not lazily later.
            destination.Properties = new System.Collections.ObjectModel.ObservableCollection<ERPEntityPropertyBase>(source.Properties.Select(p => mapper.Map<ERPEntityProperty, ERPEntityPropertyBase>(p)));
        }

        // Mirrors ERPEntityMapper.Map in the other direction: scalars are copied, the two enums go
        // through the mapper, and AfterMapping supplies Properties last.
        protected override global::MelnoTec.ERP.Connection.ERPEntity Map(global::MelnoTec.ERP.Connection.ServerV2.ERPEntity source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            var result = new global::MelnoTec.ERP.Connection.ERPEntity
            {
                __PrivateData = source.__PrivateData,
                Id = source.Id,
                Created = source.Created,
                CreatedBy = source.CreatedBy,
                CreatedByDisplay = source.CreatedByDisplay,
                CreatedOnBehalfOf = source.CreatedOnBehalfOf,
                CreatedOnBehalfOfDisplay = source.CreatedOnBehalfOfDisplay,
                Modified = source.Modified,
                ModifiedBy = source.ModifiedBy,
                ModifiedByDisplay = source.ModifiedByDisplay,
                ModifiedOnBehalfOf = source.ModifiedOnBehalfOf,
                ModifiedOnBehalfOfDisplay = source.ModifiedOnBehalfOfDisplay,
                Archived = source.Archived,
                ArchivedBy = source.ArchivedBy,
                ArchivedByDisplay = source.ArchivedByDisplay,
                ArchivedOnBehalfOf = source.ArchivedOnBehalfOf,
                ArchivedOnBehalfOfDisplay = source.ArchivedOnBehalfOfDisplay,
                ExpirationDate = source.ExpirationDate,
                State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.EntityState, global::MelnoTec.ERP.Connection.EntityState>(source.State),
                ActionReference = source.ActionReference,
                ReferenceState = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.EntityRefenceState, global::MelnoTec.ERP.Connection.EntityRefenceState>(source.ReferenceState),
                ReferenceChangeReference = source.ReferenceChangeReference,
                ExtendedInfo = source.ExtendedInfo,
                LockedBy = source.LockedBy,
            };
            AfterMapping(source, result, mapper);
            return result;
        }
    }

    /// <summary>
    /// Written by hand because the target subtype depends on sp.Type, which generated mapping
    /// cannot choose.
    /// </summary>
    internal class ERPEntityPropertyMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPEntityProperty, ERPEntityPropertyBase>
    {
        /// <summary>
        /// Chooses the concrete client subclass from sp.Type, parses sp.Value into that subclass's
        /// typed Value, and then copies the fields all subclasses share. sp.Type is read first, so
        /// sp must be non-null.
        /// </summary>
        protected override ERPEntityPropertyBase Map(ERPEntityProperty sp, IMapper mapper)
        {
            // Every case that breaks out of the switch assigns this, and only the early returns
            // leave it null, so the code after the switch can dereference it.
            ERPEntityPropertyBase destination = null;

            switch (sp.Type)
            {
                // String values are taken verbatim with no JSON decoding, so the text is neither
                // unquoted nor unescaped.
                case MelnoTec.ERP.Connection.ServerV2.ERPStorageType.String:
                    destination = new ERPEntityStringProperty() { Value = sp.Value };
                    break;
                case MelnoTec.ERP.Connection.ServerV2.ERPStorageType.Integer:
                    // An empty or null Value maps to a null int rather than being parsed, so ""
                    // never reaches JsonConvert; non-empty text must be valid JSON for an int,
                    // e.g. "42" gives 42, and "abc" throws.
                    destination = new ERPEntityIntegerProperty() { Value = string.IsNullOrEmpty(sp.Value) ? default : JsonConvert.DeserializeObject<int?>(sp.Value) };
                    break;
                case MelnoTec.ERP.Connection.ServerV2.ERPStorageType.DateTime:
                    // Dates are read as JSON strings, so the stored text carries its quotes, e.g.
                    // "\"2020-01-31T00:00:00\"", matching what SerializeObject writes on the way
                    // back.
                    destination = new ERPEntityDateTimeProperty() { Value = string.IsNullOrEmpty(sp.Value) ? default : JsonConvert.DeserializeObject<DateTime?>(sp.Value) };

                    break;
                case MelnoTec.ERP.Connection.ServerV2.ERPStorageType.Decimal:
                    // Read as JSON, so "12.5" gives 12.5m and the text "null" gives null. An empty
                    // string is caught by the check and never reaches the parser.
                    destination = new ERPEntityDecimalProperty() { Value = string.IsNullOrEmpty(sp.Value) ? default : JsonConvert.DeserializeObject<decimal?>(sp.Value) };

                    break;
                case MelnoTec.ERP.Connection.ServerV2.ERPStorageType.Boolean:
                    // Expects JSON literals, so "true" gives true and "false" gives false, and
                    // other text makes DeserializeObject throw.
                    destination = new ERPEntityBooleanProperty() { Value = string.IsNullOrEmpty(sp.Value) ? default : JsonConvert.DeserializeObject<bool?>(sp.Value) };
                    break;
                // Each nested server entity is converted through the ServerV2 ERPEntity to
                // ERPEntity pair, whose AfterMapping maps that entity's own properties again.
                // Conversion therefore recurses as deep as the nested data goes.
                case MelnoTec.ERP.Connection.ServerV2.ERPStorageType.Entity:
                    // A null Entities list from the server becomes an empty collection here, so
                    // client code can add to it without a null check.
                    destination = new ERPEntityEntityProperty() { Entities = new System.Collections.ObjectModel.ObservableCollection<ERPEntity>(sp.Entities?.Select(e => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPEntity, ERPEntity>(e)) ?? Array.Empty<ERPEntity>()),
                    ViewActions = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPViewActions, ERPViewActions>(sp.ViewActions), ContainsRefEntities = sp.ContainsRefEntities };
                    break;

                // Undefined and unknown storage types produce no property at all; callers mapping
                // a Properties list receive null entries for them.
                case MelnoTec.ERP.Connection.ServerV2.ERPStorageType.Undefined:
                    return null;

                default:
                    return null;
            }


            // Common fields are set only after the switch, because destination is created there
            // with its concrete subtype.
            destination.FieldName = sp.FieldName;
            // Type is converted from sp.Type through the enum mapper instead of being inferred
            // from the subclass created above.
            destination.Type = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPStorageType, ERPStorageType>(sp.Type);
            destination.IsHidden = sp.IsHidden;
            destination.IsReadOnly = sp.IsReadOnly;
            // Options are copied through the mapper and never left null, so readers can index into
            // the dictionary directly.
            destination.Options = mapper.Map<Dictionary<string, string>, Dictionary<string, string>>(sp.Options) ?? new Dictionary<string, string>();
            return destination;
        }
    }

    /// <summary>
    /// Flattens a typed client property into the one ServerV2 shape that serves every storage type,
    /// writing the typed Value out as text.
    /// </summary>
    internal class ERPEntityPropertyMapper1 : TypeMapperBase<ERPEntityPropertyBase, MelnoTec.ERP.Connection.ServerV2.ERPEntityProperty>
    {
        /// <summary>
        /// FieldName, Type and Options are set before the switch because they apply to every
        /// subtype, and the switch adds only the value-specific member.
        /// </summary>
        protected override MelnoTec.ERP.Connection.ServerV2.ERPEntityProperty Map(ERPEntityPropertyBase sp, IMapper mapper)
        {
            MelnoTec.ERP.Connection.ServerV2.ERPEntityProperty destination = new MelnoTec.ERP.Connection.ServerV2.ERPEntityProperty();

            destination.FieldName = sp.FieldName;
            // Type is taken from the client's Type field, not from the runtime subclass that the
            // switch below inspects.
            destination.Type = mapper.Map<global::MelnoTec.ERP.Connection.ERPStorageType, MelnoTec.ERP.Connection.ServerV2.ERPStorageType>(sp.Type);
            // A new dictionary is built so the server object never shares the client's Options
            // instance.
            destination.Options = sp.Options?.Select(k => k).ToDictionary(k => k.Key, v => v.Value) ?? new Dictionary<string, string>();

            // The cases test the runtime subclass of sp in order, and the first case that matches
            // wins.
            switch (sp)
            {
                case ERPEntityStringProperty pStr:
                    // Passed through unchanged. This is the inverse of the String case in
                    // ERPEntityPropertyMapper, which also reads the text verbatim.
                    destination.Value = pStr.Value;
                    break;
                case ERPEntityIntegerProperty pInt:
                    // SerializeObject of a null int? yields the text "null", not an empty string;
                    // the reverse mapper parses "null" back to null, so a round trip keeps null.
                    destination.Value = JsonConvert.SerializeObject(pInt.Value);
                    break;
                case ERPEntityDecimalProperty pDecimal:
                    // Newtonsoft writes a decimal as JSON number text, so 12.5m becomes "12.5",
                    // which the Decimal case of the reverse mapper reads back.
                    destination.Value = JsonConvert.SerializeObject(pDecimal.Value);
                    break;
                case ERPEntityBooleanProperty pBool:
                    // Writes lowercase JSON literals, so true becomes "true", matching what the
                    // Boolean case of the reverse mapper expects.
                    destination.Value = JsonConvert.SerializeObject(pBool.Value);
                    break;
                case ERPEntityDateTimeProperty pDate:
                    // Produces quoted JSON date text, which the DateTime case of
                    // ERPEntityPropertyMapper reads back with DeserializeObject.
                    destination.Value = JsonConvert.SerializeObject(pDate.Value);
                    break;
                case ERPEntityEntityProperty pEntity:
                    // Unlike the reverse direction, a null Entities list stays null here rather
                    // than becoming empty.
                    destination.Entities = pEntity.Entities?.Select(e => mapper.Map<global::MelnoTec.ERP.Connection.ERPEntity, MelnoTec.ERP.Connection.ServerV2.ERPEntity>(e)).ToArray();
                    break;
                default:
                    // Every concrete property subtype must have a case here; a new subtype added
                    // without one fails at mapping time.
                    throw new Exception("Unknown entity property type.");
            }

            return destination;
        }
    }

    /// <summary>
    /// Maps only from the server to the client. Apart from the InternalName fallback, every member
    /// is copied or mapped one to one.
    /// </summary>
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportConfig), typeof(ERPExportConfig))]
    internal class ERPExportConfigMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPExportConfig, ERPExportConfig>
    {
        /// <summary>
        /// The initializer has already copied InternalName, so this overwrites it only when the
        /// copy is null or empty. For example, InternalName "" with DisplayName "Orders" gives
        /// "Orders", and if DisplayName is also empty the result stays empty.
        /// </summary>
        private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.ERPExportConfig source, ERPExportConfig destination, IMapper mapper)
        {
            //Fallback for configs without internal name
            if(string.IsNullOrEmpty(source.InternalName))
            {
                destination.InternalName = source.DisplayName;
            }
        }

        /// <summary>
        /// Fields is mapped element by element through the ERPExportField pair, which recurses into
        /// SubFields, and a null Fields stays null. AdditioanlConfigJson is copied as raw text and
        /// is not parsed here.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ERPExportConfig Map(global::MelnoTec.ERP.Connection.ServerV2.ERPExportConfig source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            var result = new global::MelnoTec.ERP.Connection.ERPExportConfig
            {
                InternalName = source.InternalName,
                DisplayName = source.DisplayName,
                ExportTypeId = source.ExportTypeId,
                Version = source.Version,
                MultiExport = source.MultiExport,
                Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPExportField, global::MelnoTec.ERP.Connection.ERPExportField>(a)).ToArray(),
                AdditioanlConfigJson = source.AdditioanlConfigJson,
                HasPostOperation = source.HasPostOperation,
            };
            // Must follow construction so the fallback can replace the InternalName value the
            // initializer copied.
            AfterMapping(source, result, mapper);
            return result;
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportEntity), typeof(ERPExportEntity))]
    internal class ERPExportEntityMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPExportEntity, ERPExportEntity>
    {
        /// <summary>
        /// Returns null for a null source. Otherwise the only member, Properties, is rebuilt as an
        /// array, and a null list stays null.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ERPExportEntity Map(global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntity source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ERPExportEntity
            {
                // Each export property is converted by ERPExportPropertyMapper, whose Entities
                // come back through this mapper. Export entities and their properties therefore
                // nest to whatever depth the data has.
                Properties = source.Properties?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPExportProperty, global::MelnoTec.ERP.Connection.ERPExportProperty>(a)).ToArray(),
            };
        }
    }

    [GeneratedMapper(typeof(ERPExportEntity), typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportEntity))]
    internal class ERPExportEntityMapper1 : TypeMapperBase<ERPExportEntity, MelnoTec.ERP.Connection.ServerV2.ERPExportEntity>
    {
        /// <summary>
        /// Mirror of ERPExportEntityMapper toward the server, with the same null handling and the
        /// same mutual recursion through ERPExportPropertyMapper1.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntity Map(global::MelnoTec.ERP.Connection.ERPExportEntity source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntity
            {
                Properties = source.Properties?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ERPExportProperty, global::MelnoTec.ERP.Connection.ServerV2.ERPExportProperty>(a)).ToArray(),
            };
        }
    }

    [GeneratedMapper(typeof(ERPExportEntityProperty), typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty))]
    internal class ERPExportEntityPropertyMapper : TypeMapperBase<ERPExportEntityProperty, MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty>
    {
        /// <summary>
        /// Converts the DataType enum and the Properties dictionary through the mapper. No
        /// empty-dictionary fallback is applied, so the result for a null dictionary is whatever
        /// the dictionary mapping returns.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty Map(global::MelnoTec.ERP.Connection.ERPExportEntityProperty source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty
            {
                DataType = mapper.Map<global::MelnoTec.ERP.Connection.ERPDataType, global::MelnoTec.ERP.Connection.ServerV2.ERPDataType>(source.DataType),
                Properties = mapper.Map<global::System.Collections.Generic.Dictionary<string, string>, global::System.Collections.Generic.Dictionary<string, string>>(source.Properties),
            };
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty), typeof(ERPExportEntityProperty))]
    internal class ERPExportEntityPropertyMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty, ERPExportEntityProperty>
    {
        /// <summary>
        /// Mirror of ERPExportEntityPropertyMapper from the server side back to the client,
        /// converting DataType the other way and the dictionary the same way.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ERPExportEntityProperty Map(global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntityProperty source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ERPExportEntityProperty
            {
                DataType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPDataType, global::MelnoTec.ERP.Connection.ERPDataType>(source.DataType),
                Properties = mapper.Map<global::System.Collections.Generic.Dictionary<string, string>, global::System.Collections.Generic.Dictionary<string, string>>(source.Properties),
            };
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportField), typeof(ERPExportField))]
    internal class ERPExportFieldMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPExportField, ERPExportField>
    {
        /// <summary>
        /// SubFields maps through this same type pair, so a field tree of any depth is rebuilt
        /// level by level, and a null SubFields ends the recursion for that branch.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ERPExportField Map(global::MelnoTec.ERP.Connection.ServerV2.ERPExportField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ERPExportField
            {
                Name = source.Name,
                TableColumnName = source.TableColumnName,
                Expression = source.Expression,
                SubFields = source.SubFields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPExportField, global::MelnoTec.ERP.Connection.ERPExportField>(a)).ToArray(),
            };
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportProperty), typeof(ERPExportProperty))]
    internal class ERPExportPropertyMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPExportProperty, ERPExportProperty>
    {
        /// <summary>
        /// Value is copied as plain text without the JSON conversion that entity properties get.
        /// Entities recurses through ERPExportEntityMapper, and null lists stay null.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ERPExportProperty Map(global::MelnoTec.ERP.Connection.ServerV2.ERPExportProperty source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ERPExportProperty
            {
                FieldName = source.FieldName,
                Value = source.Value,
                Entities = source.Entities?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntity, global::MelnoTec.ERP.Connection.ERPExportEntity>(a)).ToArray(),
            };
        }
    }
    [GeneratedMapper(typeof(ERPExportProperty), typeof(MelnoTec.ERP.Connection.ServerV2.ERPExportProperty))]
    internal class ERPExportPropertyMapper1 : TypeMapperBase<ERPExportProperty, MelnoTec.ERP.Connection.ServerV2.ERPExportProperty>
    {
        /// <summary>
        /// Mirror of ERPExportPropertyMapper toward the server: Value is copied as is, and Entities
        /// goes through ERPExportEntityMapper1.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.ERPExportProperty Map(global::MelnoTec.ERP.Connection.ERPExportProperty source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.ERPExportProperty
            {
                FieldName = source.FieldName,
                Value = source.Value,
                Entities = source.Entities?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ERPExportEntity, global::MelnoTec.ERP.Connection.ServerV2.ERPExportEntity>(a)).ToArray(),
            };
        }
    }
}
