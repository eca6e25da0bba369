/*
 * Makes copies of management configuration objects of the same type. Each mapper class overrides
 * Map to build a new instance from a source instance. Scalar and string properties are copied
 * directly, while nested objects and array elements are passed back through the IMapper the method
 * receives. Those nested calls ask for the same source and destination type, so a MgmtTranslation
 * inside a MgmtTranslationConfiguration is copied by the mapper registered for that pair, here
 * MgmtTranslationCloneMapper. Every Map here checks for a null source first and returns default,
 * and every array property keeps null as null instead of turning it into an empty array.
 */
namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    using System;
    using System.Linq;
    using MelnoTec.ERP.Connection;
    using MelnoTec.Mapping;
    using MelnoTec.Mapping.Abstractions;

    /// <summary>
    /// Clones import information. History and Dependencies are rebuilt as new arrays of the same
    /// length, so replacing an element in the clone's arrays leaves the source arrays untouched.
    /// </summary>
    [GeneratedMapperAttribute(typeof(MgmtImportInformation), typeof(MgmtImportInformation))]
    internal class MgmtImportInformationCloneMapper : TypeMapperBase<MgmtImportInformation, MgmtImportInformation>
    {
            protected override MgmtImportInformation Map(MgmtImportInformation source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                // IsReadonly and IsReadOnly are two separate properties, and each is copied on its
                // own. A property not listed in this initializer keeps whatever the parameterless
                // constructor gives it, so a new property on the type is not cloned until it is
                // added here.
                return new MgmtImportInformation()
                {
                    History = source.History != null ? source.History.Select(a => mapper.Map<MgmtImportHistoryEntry, MgmtImportHistoryEntry>(a)).ToArray() : default,
                    IsLocked = source.IsLocked,
                    Version = source.Version,
                    Dependencies = source.Dependencies != null ? source.Dependencies.Select(a => mapper.Map<MgmtExportDependency, MgmtExportDependency>(a)).ToArray() : default,
                    ImportId = source.ImportId,
                    PackageName = source.PackageName,
                    IsReadonly = source.IsReadonly,
                    IsReadOnly = source.IsReadOnly,
                    ExportID = source.ExportID,
                };
            }
    }

    /// <summary>
    /// A field mapping carries only the interface field name, the Mapping value and its
    /// MgmtInterfaceFieldMappingType. All three are assigned straight across, with no nested mapper
    /// calls.
    /// </summary>
    [GeneratedMapperAttribute(typeof(MgmtInterfaceFieldMapping), typeof(MgmtInterfaceFieldMapping))]
    internal class MgmtInterfaceFieldMappingCloneMapper : TypeMapperBase<MgmtInterfaceFieldMapping, MgmtInterfaceFieldMapping>
    {
            protected override MgmtInterfaceFieldMapping Map(MgmtInterfaceFieldMapping source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                return new MgmtInterfaceFieldMapping()
                {
                    InterfaceFieldName = source.InterfaceFieldName,
                    Mapping = source.Mapping,
                    Type = source.Type,
                };
            }
    }

    [GeneratedMapperAttribute(typeof(MgmtScanConfig), typeof(MgmtScanConfig))]
    internal class MgmtScanConfigCloneMapper : TypeMapperBase<MgmtScanConfig, MgmtScanConfig>
    {
            protected override MgmtScanConfig Map(MgmtScanConfig source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                // Every scan setting, including ExtendedConfiguration and BarcodeRegex, is
                // assigned as-is rather than mapped.
                return new MgmtScanConfig()
                {
                    TemplateFile = source.TemplateFile,
                    IsActive = source.IsActive,
                    SkipPage = source.SkipPage,
                    CreateEntry = source.CreateEntry,
                    ServerTemplate = source.ServerTemplate,
                    FieldName = source.FieldName,
                    State = source.State,
                    IsReadOnly = source.IsReadOnly,
                    ExtendedConfiguration = source.ExtendedConfiguration,
                    Barcode = source.Barcode,
                    BarcodeRegex = source.BarcodeRegex,
                };
            }
    }

    /// <summary>
    /// Field assignments copy FieldName, Value and Expression directly.
    /// </summary>
    [GeneratedMapperAttribute(typeof(MgmtScanProfileFieldAssignment), typeof(MgmtScanProfileFieldAssignment))]
    internal class MgmtScanProfileFieldAssignmentCloneMapper : TypeMapperBase<MgmtScanProfileFieldAssignment, MgmtScanProfileFieldAssignment>
    {
            protected override MgmtScanProfileFieldAssignment Map(MgmtScanProfileFieldAssignment source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                return new MgmtScanProfileFieldAssignment()
                {
                    FieldName = source.FieldName,
                    Value = source.Value,
                    Expression = source.Expression,
                };
            }
    }

    [GeneratedMapperAttribute(typeof(MgmtScriptAction), typeof(MgmtScriptAction))]
    internal class MgmtScriptActionCloneMapper : TypeMapperBase<MgmtScriptAction, MgmtScriptAction>
    {
            protected override MgmtScriptAction Map(MgmtScriptAction source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                // Parameters is assigned directly rather than mapped, unlike the array properties
                // of MgmtImportInformation. If it is a reference type, the clone and the source
                // share it.
                return new MgmtScriptAction()
                {
                    Name = source.Name,
                    Callback = source.Callback,
                    ActionType = source.ActionType,
                    Parameters = source.Parameters,
                };
            }
    }

    /// <summary>
    /// Copies the key/value pair together with ConfigType and IsReadOnly.
    /// </summary>
    [GeneratedMapperAttribute(typeof(MgmtTableColumnConfiguration), typeof(MgmtTableColumnConfiguration))]
    internal class MgmtTableColumnConfigurationCloneMapper : TypeMapperBase<MgmtTableColumnConfiguration, MgmtTableColumnConfiguration>
    {
            protected override MgmtTableColumnConfiguration Map(MgmtTableColumnConfiguration source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                return new MgmtTableColumnConfiguration()
                {
                    Key = source.Key,
                    Value = source.Value,
                    ConfigType = source.ConfigType,
                    IsReadOnly = source.IsReadOnly,
                };
            }
    }

    [GeneratedMapperAttribute(typeof(MgmtTableColumnWithTable), typeof(MgmtTableColumnWithTable))]
    internal class MgmtTableColumnWithTableCloneMapper : TypeMapperBase<MgmtTableColumnWithTable, MgmtTableColumnWithTable>
    {
            protected override MgmtTableColumnWithTable Map(MgmtTableColumnWithTable source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                // Column is the only member cloned through the mapper, using the registration for
                // MgmtTableColumn. TableName and TableId are copied as values.
                return new MgmtTableColumnWithTable()
                {
                    Column = mapper.Map<MgmtTableColumn, MgmtTableColumn>(source.Column),
                    TableName = source.TableName,
                    TableId = source.TableId,
                };
            }
    }

    /// <summary>
    /// A translation entry is flat: Language, FileId, FileName and IsReadOnly are copied directly.
    /// </summary>
    [GeneratedMapperAttribute(typeof(MgmtTranslation), typeof(MgmtTranslation))]
    internal class MgmtTranslationCloneMapper : TypeMapperBase<MgmtTranslation, MgmtTranslation>
    {
            protected override MgmtTranslation Map(MgmtTranslation source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                return new MgmtTranslation()
                {
                    Language = source.Language,
                    FileId = source.FileId,
                    FileName = source.FileName,
                    IsReadOnly = source.IsReadOnly,
                };
            }
    }

    [GeneratedMapperAttribute(typeof(MgmtTranslationConfiguration), typeof(MgmtTranslationConfiguration))]
    internal class MgmtTranslationConfigurationCloneMapper : TypeMapperBase<MgmtTranslationConfiguration, MgmtTranslationConfiguration>
    {
            protected override MgmtTranslationConfiguration Map(MgmtTranslationConfiguration source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                // Example: Translations holding [a, null] becomes a new two-element array. It
                // holds a copy of a made by MgmtTranslationCloneMapper and then null, because that
                // mapper returns default for a null source. A null Translations stays null.
                return new MgmtTranslationConfiguration()
                {
                    Translations = source.Translations != null ? source.Translations.Select(a => mapper.Map<MgmtTranslation, MgmtTranslation>(a)).ToArray() : default,
                    DefaultLanguage = source.DefaultLanguage,
                };
            }
    }

    /// <summary>
    /// Copies Key, Value and ConfigType only. Unlike MgmtTableColumnConfigurationCloneMapper, no
    /// IsReadOnly is set here.
    /// </summary>
    [GeneratedMapperAttribute(typeof(MgmtViewPrefilterConfiguration), typeof(MgmtViewPrefilterConfiguration))]
    internal class MgmtViewPrefilterConfigurationCloneMapper : TypeMapperBase<MgmtViewPrefilterConfiguration, MgmtViewPrefilterConfiguration>
    {
            protected override MgmtViewPrefilterConfiguration Map(MgmtViewPrefilterConfiguration source, IMapper mapper)
            {
                if (source == null)
                {
                    return default;
                }

                return new MgmtViewPrefilterConfiguration()
                {
                    Key = source.Key,
                    Value = source.Value,
                    ConfigType = source.ConfigType,
                };
            }
    }
}
