/*
 * Builds the designer data source for an ERP report and, before that, moves version 1.0 reports to
 * the newer binding format. CreateReportMetadata is the entry point. For a version 1 report, it
 * asks the user to confirm. It then gets an old-to-new binding map from CreateConversionBindings,
 * which walks the table graph to a fixed depth and records column paths and display paths. The
 * report applies that map and then turns its bindings into expressions. For every report that gets
 * past the prompt, CreateReportMetadataV2 then builds a MetadataV2 type graph from the root table
 * and assigns the result as the report's data source.
 */
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using DevExpress.Mvvm;
using DevExpress.XtraReports.Import;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Art = MelnoTec.DMS.ClientPlugin.ERP.ReportArgs;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Static class that provides convenient conversion functions.
    /// </summary>
    internal static class ReportConversion
    {
        /// <summary>
        /// Returns false only when the user declines converting a version 1 report; the report is
        /// then left untouched. Every other path returns true and replaces the report's DataSource,
        /// even if the binding conversion threw.
        /// </summary>
        public static bool CreateReportMetadata(ReportObject report, MgmtCache cache, MgmtTableWrapperBase table, IMessageBoxService msgService)
        {
            // Only version 1 reports need binding conversion; other versions go straight to
            // building the version 2 metadata.
            if (report.CurrentVersion == 1)
            {
                var result = msgService.ShowMessage(tr._("Report version 1.0 detected. ERP Reports previously used different bindings than 23.2. Are you sure you want to convert?"),
                                                    tr._("Report Conversion"), MessageButton.YesNo, MessageIcon.Information);
                if (result != MessageResult.Yes)
                {
                    return false;
                }
                // The map is built before the splash text is set and before any change to the
                // report, so it reflects the original table schema.
                var bindings = CreateConversionBindings(cache.Addon, table);
                // Setting the splash state can fail, for example when no splash screen is showing,
                // so the failure is swallowed to keep conversion going.
                try
                {
                    DXSplashScreen.SetState(tr._("Converting ERP-Report..."));
                }
                catch
                {
                    // Ignore failure to set state.
                }
                // Conversion runs in two stages on the same report: first the old paths are
                // rewritten through the map, then the bindings are turned into expressions if the
                // converter reports it can.
                try
                {
                    // Convert report bindings to version 2.0 and then to expressions.
                    report.ConvertToV2(bindings);
                    var converter = new BindingsConverter(report);
                    if (converter.CanConvert())
                    {
                        converter.Convert();
                    }
                }
                catch (Exception ex)
                {
                    // A failed conversion is only logged; the method still attaches the new data
                    // source and returns true, so the report may keep partly converted bindings.
                    Logging.WriteException(ex);
                }
            }
            // The data source is attached after conversion so the designer resolves the converted
            // expressions against the version 2 type graph.
            report.DataSource = CreateReportMetadataV2(cache, table);
            // These assignments go to the static default settings object, so they affect every
            // designer opened afterwards in the process, not just this report.
            DevExpress.XtraReports.Configuration.Settings.Default.UserDesignerOptions.DataBindingMode = DevExpress.XtraReports.UI.DataBindingMode.ExpressionsAdvanced;
            DevExpress.XtraReports.Configuration.Settings.Default.UserDesignerOptions.ConvertBindingsToExpressions = PromptBoolean.True;
            return true;
        }

        /// <summary>
        /// Creates the relevant bindings to convert ERP-Report bindings from version 1.0 (without extension) to version 2.0 (with extension).
        /// </summary>
        /// <param name="a">The ERP-Addon.</param>
        /// <param name="b">The report type.</param>
        /// <returns>A dictonary of bindings.</returns>
        static Dictionary<string, string> CreateConversionBindings(ConnectionAddon a, MgmtTableWrapperBase b)
        {
            // Get metadata in version 1.0
            var dictTableToMgmt = new Dictionary<string, MgmtTableWrapperBase>();
            // Relation (SableView) fields found during the walk, processed after all tables exist
            // so their key columns can be looked up.
            var binding_quads = new List<ReportConversionPathBinding>();
            // Per table name, maps each generated column name to its display path; relation key
            // columns map to null.
            var dictColumnNodeNames = new Dictionary<string, Dictionary<string, string>>();
            // Per table name, maps nested column names to their new "A > B > C" style paths; only
            // filled for columns reached through at least one table hop.
            var dictColumnTooltip = new Dictionary<string, Dictionary<string, string>>();
            // dictTableToMgmt doubles as the visited set: referenced tables are added before
            // recursion, and SableView fields are only followed into tables already in it.
            dictTableToMgmt[b.TableName] = b;
            var dataSet = new NamedDataSet(xReportDataSourceHelper.tableDataExtract);
            AddTable(b.TableName);

            // Build named-dataset for conversion.
            DataColumn AddTable(string tableName)
            {
                // Reuse the key column if the table was already created.
                if (dataSet.Tables.Contains(tableName))
                {
                    // Returning early here also stops recursion when a relation leads back to a
                    // table that is still being built, because the table is added to the data set
                    // before its columns are filled.
                    return dataSet.Tables[tableName].Columns[xReportDataSourceHelper.pkColumnName];
                }
                var table = dataSet.Tables.Add(tableName);
                dictColumnNodeNames[table.TableName] = new Dictionary<string, string>();
                dictColumnTooltip[table.TableName] = new Dictionary<string, string>();
                var rxList = new List<object>();
                // The key column is added first and gets the sample value 1, so the column order
                // and the rxList order start aligned. Every later column add is paired with
                // exactly one rxList value.
                var systemColumn = table.Columns.Add(xReportDataSourceHelper.pkColumnName, typeof(long));
                rxList.Add(1L);
                // The empty path arrays make the prefix empty at the top level, so root columns
                // keep their plain names.
                AddColumnRecursively(table, systemColumn, rxList, 0, tableName, new MgmtTableAddonColumnData[0], new MgmtTableAddonColumnData[0]);
                table.PrimaryKey = new[] { systemColumn };
                // The single sample row is added only after recursion, when rxList holds one value
                // for each column in the same order.
                table.Rows.Add(rxList.ToArray());
                return systemColumn;
            }

            // Creates a table recursively with metadata information.
            void AddColumnRecursively(DataTable dataTable, DataColumn systemColumn, List<object> rxList, int currentLevel, string mgmtTableName, MgmtTableAddonColumnData[] currentPath, MgmtTableAddonColumnData[] currentPathRelation)
            {
                var prefix = string.Empty;
                if (currentPath?.Length > 0)
                {
                    // Example: a path of columns Customer then Address gives "Customer",
                    // separator, "Address", separator, so a nested field City becomes one flat
                    // column in the same DataTable.
                    prefix = string.Join(ReportArgs.GetSeperator(), currentPath.Select(nn => nn.Column.ColumnName)) + ReportArgs.GetSeperator();
                }

                var tooltipPrefix = string.Empty;
                if (currentPath?.Length > 0)
                {
                    // Same path joined by display names, used as the visible label of nested
                    // columns.
                    tooltipPrefix = $"{String.Join(" > ", currentPath.Select(x => x.Column.DisplayName))} > ";
                }

                // Build tooltip suffix.
                var tooltipSuffix = string.Empty;
                if (currentPath?.Length > 0)
                {
                    // Same path joined by column names, which becomes the new-format binding path;
                    // it stays empty at the root, so root columns get no dictColumnTooltip entry.
                    tooltipSuffix = $"{String.Join(" > ", currentPath.Select(x => x.Column.ColumnName))} > ";
                }

                // Registers every table referenced by this table's fields that hasn't been seen
                // yet, before the fields are walked, so the SableView check below finds them.
                // Unresolvable references (ReferencedTable null) are dropped.
                var mgmtTables = dictTableToMgmt[mgmtTableName].Fields.Where(nn => !string.IsNullOrEmpty(nn.ReferencedTableName) && !dictTableToMgmt.ContainsKey(nn.ReferencedTableName)).Select(nn => nn.ReferencedTable).Where(nn => nn != null).ToArray();
                if (mgmtTables.Length > 0)
                {
                    foreach (var curr in mgmtTables)
                    {
                        dictTableToMgmt[curr.TableName] = curr;
                    }
                }
                foreach (var kvp in dictTableToMgmt[mgmtTableName].Fields)
                {
                    var field = kvp;
                    // The key column was already added by AddTable, so adding it again would throw
                    // on the duplicate name.
                    if (field.ColumnName == xReportDataSourceHelper.pkColumnName)
                    {
                        continue;
                    }
                    if (field.Type == ERPDataType.SableView)
                    {
                        // Relations are only followed below depth 3 and only into registered
                        // tables; each one gets its own DataTable in the data set rather than
                        // being flattened.
                        if (currentLevel < 3 && dictTableToMgmt.ContainsKey(field.ReferencedTableName))
                        {
                            AddTable(field.ReferencedTableName);
                            var woMgmtTableName = string.Empty;
                            if (currentPathRelation != null)
                            {
                                if (currentPathRelation.Any(nn => nn.Table.TableName == mgmtTableName))
                                {
                                    // When the current table already appears on the relation path,
                                    // the column names from that point back are joined after a
                                    // leading separator. Only the column lookup further down uses
                                    // this suffix.
                                    woMgmtTableName = ReportArgs.GetSeperator() + string.Join(ReportArgs.GetSeperator(), currentPathRelation.Reverse().SkipWhile(nn => nn.Table.TableName != mgmtTableName).Select(nn => nn.Column.ColumnName));
                                }
                            }
                            // The referenced column's ReferenceName becomes the new path's last
                            // segment; if it is missing, the field's own column name is used.
                            var refField = dictTableToMgmt[field.ReferencedTableName].Fields.FirstOrDefault(nn => nn.ColumnName == field.ReferencedColumnName);
                            binding_quads.Add(new ReportConversionPathBinding()
                            {
                                ReferencedTable = systemColumn,
                                ReferencedColumnName = woMgmtTableName,
                                FieldTable = field.ReferencedTableName,
                                Field = field.ReferencedColumnName,
                                OldPath = $"{dataTable.TableName}{ReportArgs.GetSeperator()}{prefix}{field.ColumnName}",
                                OldTooltip = tooltipPrefix + field.DisplayName,
                                NewPath = tooltipSuffix + (refField?.ReferenceName ?? field.ColumnName)
                            });
                        }
                    }
                    else if (field.Type == ERPDataType.MgmtTable)
                    {
                        // Table references are flattened up to depth 3 (levels 0 to 2 recurse); at
                        // level 3 the reference is skipped entirely, with no column and no sample
                        // value.
                        if (currentLevel != 3)
                        {
                            // Copies are extended so that sibling fields at this level keep their
                            // own unextended path arrays.
                            var currentPathList = currentPath.ToList();
                            currentPathList.Add(new MgmtTableAddonColumnData()
                            {
                                Table = dictTableToMgmt[mgmtTableName],
                                Column = field
                            });
                            var currentPathRelationList = currentPathRelation.ToList();
                            currentPathRelationList.Add(new MgmtTableAddonColumnData()
                            {
                                Table = dictTableToMgmt[mgmtTableName],
                                Column = field
                            });
                            // Each table reference adds two long columns: the plain path name and
                            // a "##" prefixed one that serves as the parent column for the nested
                            // table. Each gets a sample value so rxList stays aligned.
                            dataTable.Columns.Add(prefix + field.ColumnName, typeof(long));
                            dictColumnNodeNames[dataTable.TableName][prefix + field.ColumnName] = null;
                            rxList.Add(1L);
                            var dataColumn = dataTable.Columns.Add("##" + prefix + field.ColumnName, typeof(long));
                            dictColumnNodeNames[dataTable.TableName][dataColumn.ColumnName] = null;
                            rxList.Add(1L);
                            // systemColumn.Table is always the DataTable being filled, so this
                            // tests whether the reference points back to that same top-level
                            // table. Only that self-reference keeps the accumulated relation path;
                            // other targets start a fresh one.
                            if (systemColumn.Table.TableName != field.ReferencedTableName)
                            {
                                AddColumnRecursively(dataTable, dataColumn, rxList, currentLevel + 1, field.ReferencedTableName, currentPathList.ToArray(), new MgmtTableAddonColumnData[0]);
                            }
                            else
                            {
                                AddColumnRecursively(dataTable, systemColumn, rxList, currentLevel + 1, field.ReferencedTableName, currentPathList.ToArray(), currentPathRelationList.ToArray());
                            }
                        }
                    }
                    else
                    {
                        // Plain fields record their display label; a nested field also records its
                        // new column-name path for the binding map.
                        dictColumnNodeNames[dataTable.TableName][prefix + field.ColumnName] = tooltipPrefix + field.DisplayName;
                        if (!string.IsNullOrEmpty(tooltipSuffix))
                        {
                            dictColumnTooltip[dataTable.TableName][prefix + field.ColumnName] = tooltipSuffix + field.ColumnName;
                        }
                        // Each case adds a column and one matching sample value. Types not listed
                        // here get no column and no value, which keeps the column order and rxList
                        // aligned.
                        switch (field.Type)
                        {
                            case ERPDataType.Date:
                            case ERPDataType.Timestamp:
                            case ERPDataType.Time:
                                dataTable.Columns.Add(prefix + field.ColumnName, typeof(DateTime));
                                rxList.Add(DateTime.Now);
                                break;
                            case ERPDataType.Enumeration:
                                // Enumeration columns take the field's expression type with
                                // Nullable unwrapped, because DataColumn doesn't accept Nullable
                                // types.
                                var convertType = ERPItemHelper.ToExpressionType(field);
                                convertType = Nullable.GetUnderlyingType(convertType) ?? convertType;
                                dataTable.Columns.Add(prefix + field.ColumnName, convertType);
                                // The sample value has to fit the column type: value types get
                                // their default instance, reference types other than string get
                                // DBNull.
                                if (convertType == typeof(DateTime))
                                {
                                    rxList.Add(DateTime.Now);
                                }
                                else if (convertType == typeof(string))
                                {
                                    rxList.Add(field.DisplayName);
                                }
                                else if (convertType.IsValueType)
                                {
                                    rxList.Add(Activator.CreateInstance(convertType));
                                }
                                else
                                {
                                    rxList.Add(DBNull.Value);
                                }
                                break;
                            case ERPDataType.Integer:
                                dataTable.Columns.Add(prefix + field.ColumnName, typeof(int));
                                rxList.Add(1);
                                break;
                            case ERPDataType.String:
                            case ERPDataType.Image:
                            case ERPDataType.Small:
                            case ERPDataType.Medium:
                            case ERPDataType.BigInt:
                            case ERPDataType.Byte:
                            case ERPDataType.Char:
                            case ERPDataType.Widetext:
                            case ERPDataType.Multiline:
                            case ERPDataType.CaptureImage:
                                dataTable.Columns.Add(prefix + field.ColumnName, typeof(string));
                                rxList.Add(field.DisplayName);
                                break;
                            case ERPDataType.Quantity:
                                dataTable.Columns.Add(prefix + field.ColumnName, typeof(decimal));
                                rxList.Add(1m);
                                break;
                            case ERPDataType.Logical:
                                dataTable.Columns.Add(prefix + field.ColumnName, typeof(bool));
                                rxList.Add(false);
                                break;
                        }
                    }
                }
            }

            // Build bindings by comparing database knowledge graph with bindings present in report.
            var dictBindings = new Dictionary<string, string>();
            // Nested columns of the root table are mapped first. Keys are wrapped in the write
            // format on both sides; values get the read format as prefix and the default read
            // postfix as suffix.
            foreach (var kvp in dictColumnTooltip[b.TableName])
            {
                dictBindings[ReportArgs.GetWriteFormat() + kvp.Key + ReportArgs.GetWriteFormat()] = ReportArgs.GetReadFormat() + kvp.Value + ReportArgs.GetReadPostfixDefault();
            }
            // Tracks detail tables whose nested columns were already mapped; the root table is
            // seeded because its columns were mapped just above.
            var exists = new HashSet<string>();
            exists.Add(b.TableName);
            foreach (var binding in binding_quads)
            {
                var foreignKeyColumn = dataSet.Tables[binding.FieldTable].Columns[binding.Field + binding.ReferencedColumnName];
                // Maps the old relation path (table name, separator, prefix, column) to the new
                // display path built from the relation column's ReferenceName.
                dictBindings[ReportArgs.GetWriteFormat() + binding.OldPath + ReportArgs.GetWriteFormat()] = ReportArgs.GetReadFormat() + binding.NewPath + ReportArgs.GetReadPostfixDefault();
                // A detail table's nested columns are copied into the map only once, however many
                // relations point to it.
                if (!exists.Contains(binding.FieldTable))
                {
                    foreach (var duplicateColumn in dictColumnTooltip[binding.FieldTable])
                    {
                        dictBindings[ReportArgs.GetWriteFormat() + duplicateColumn.Key + ReportArgs.GetWriteFormat()] = ReportArgs.GetReadFormat() + duplicateColumn.Value + ReportArgs.GetReadPostfixDefault();
                    }
                    exists.Add(binding.FieldTable);
                }
                // ReferencedTable holds the key column of the table that owns the relation, so
                // this selects relations that start in the root table's DataTable.
                if (binding.ReferencedTable.Table.TableName == b.TableName)
                {
                    dictBindings[ReportArgs.GetWriteFormat() + binding.OldPath + ReportArgs.GetWriteFormat()] = ReportArgs.GetReadFormat() + binding.NewPath + ReportArgs.GetReadPostfixDefault();
                    // Bindings for 'two sided' graph remapping, must already be mapped for 'three sided'.
                    foreach (var duplicateColumn in dictColumnTooltip[binding.FieldTable])
                    {
                        dictBindings[ReportArgs.GetWriteFormat() + duplicateColumn.Key + ReportArgs.GetWriteFormat()] = ReportArgs.GetReadFormat() + duplicateColumn.Value + ReportArgs.GetReadPostfixDefault();
                    }
                }
            }

            // Special OverviewTable bindings.
            dictBindings[ReportArgs.GetWriteFormat() + "OverviewTable" + ReportArgs.GetWriteFormat()] = ReportArgs.GetReadFormat();
            dictBindings["&lt;DATA BAND: OverviewTable&gt;"] = "&lt;DATA BAND: DataRow&gt;";
            return dictBindings;
        }

        /// <summary>
        /// Create the new version 2.0 metadata and place it into the report.
        /// </summary>
        /// <param name="cache">The metadata cache.</param>
        /// <param name="table">The report type.</param>
        /// <returns>The metadata source object to be used for all further requests in the designer.</returns>
        public static object CreateReportMetadataV2(MgmtCache cache, MgmtTableWrapperBase table)
        {
            // Holds one type per table name; each type is stored before its fields are built, so
            // cyclic references reuse the stored type instead of recursing forever.
            var sortedTypes = new Dictionary<string, MetadataType>();
            // Shared helper types (image, multiline and system-field groups) that are not tied to
            // a table; they follow the table types in the final Types array.
            var mgmtList = new List<MetadataType>();
            var rootType = CreateType(table);
            sortedTypes[table.TableName] = rootType;
            CreateFields(rootType, table.Fields);
            // MainType names the root table's type, so the designer's field list starts there.
            return new MetadataV2()
            {
                SourceName = ReportArgs.ERPReports + " " + table.DisplayName + " Report",
                MainType = rootType.Name,
                Types = sortedTypes.Values.Concat(mgmtList).ToArray()
            }.CreateDataSource(null);

            // Creates a type without members.
            MetadataType CreateType(MgmtTableWrapperBase tableWrapper) => new MetadataType() { Name = tableWrapper.TableName };
            // Creates the members of a type.
            void CreateFields(MetadataType ownerType, IEnumerable<MgmtFieldWrapperBase> fields)
            {
                // System fields are gathered apart from the others and later exposed through a
                // single grouping property.
                var properties = new List<MetadataProperty>();
                var systemProperties = new List<MetadataProperty>();
                // Iterate through all members of a type.
                foreach (var field in fields)
                {
                    var property = new MetadataProperty();
                    property.Name = field.ColumnName;
                    property.DisplayName = field.DisplayName;
                    // Sable property.
                    if (field.Type == ERPDataType.SableView)
                    {
                        // Get referenced table.
                        var referencedTable = field.ReferencedTable;
                        // A SableView field whose referenced table can't be resolved produces no
                        // property.
                        if (referencedTable != null)
                        {
                            // Create type if not created.
                            MetadataType metadataType;
                            // The referenced type is registered before its fields are built, so a
                            // relation pointing back here finds it in sortedTypes.
                            if (!sortedTypes.ContainsKey(referencedTable.TableName))
                            {
                                metadataType = CreateType(referencedTable);
                                sortedTypes[referencedTable.TableName] = metadataType;
                                CreateFields(metadataType, referencedTable.Fields);
                            }
                            else
                            {
                                metadataType = sortedTypes[referencedTable.TableName];
                            }
                            // References to an interface wrapper keep the field's column name.
                            // Other references are renamed to the relation column's ReferenceName
                            // and are dropped if that column isn't found.
                            if (referencedTable is MgmtInterfaceWrapper)
                            {
                                property.Type = PropertyType.Collection;
                                property.TypeName = metadataType.Name;
                                properties.Add(property);
                            }
                            else
                            {
                                // Look for relation column.
                                var relationColumn = referencedTable.Fields.FirstOrDefault(nn => nn.ColumnName == field.ReferencedColumnName);
                                if (relationColumn != null)
                                {
                                    property.Name = relationColumn.ReferenceName;
                                    property.Type = PropertyType.Collection;
                                    property.TypeName = metadataType.Name;
                                    properties.Add(property);
                                }
                            }
                        }
                    }
                    else if (field.Type == ERPDataType.MgmtTable) // Table property.
                    {
                        // Table reference.
                        var referencedTable = field.ReferencedTable;
                        // A table reference becomes a single-object relation to the referenced
                        // table's type, created on first use.
                        if (referencedTable != null)
                        {
                            MetadataType metadataType;
                            if (!sortedTypes.ContainsKey(field.ReferencedTableName))
                            {
                                if (referencedTable == null)
                                {
                                    continue;
                                }
                                metadataType = CreateType(referencedTable);
                                sortedTypes[referencedTable.TableName] = metadataType;
                                CreateFields(metadataType, referencedTable.Fields);
                            }
                            else
                            {
                                metadataType = sortedTypes[field.ReferencedTableName];
                            }
                            // Relation rather than Collection: a table reference points to one
                            // row, while a SableView points to many.
                            property.Type = PropertyType.Relation;
                            property.TypeName = metadataType.Name;
                            properties.Add(property);
                        }
                    }
                    else if (field.Type == ERPDataType.Enumeration)
                    {
                        // Nullable expression types are unwrapped and marked NullableSimple, so
                        // TypeName always holds the underlying type's full name.
                        var type = ERPItemHelper.ToExpressionType(field);
                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            type = type.GetGenericArguments()[0];
                            property.Type = PropertyType.NullableSimple;
                        }
                        else
                        {
                            property.Type = PropertyType.Simple;
                        }
                        property.TypeName = type.FullName;
                        properties.Add(property);
                    }
                    else if (field.Type == ERPDataType.Image || field.Type == ERPDataType.CaptureImage) // Image property.
                    {
                        // All image fields share one helper type carrying handle, column name and
                        // image bytes; ImageType tells the designer how to render it.
                        property.Type = PropertyType.Relation;
                        property.ImageType = FieldImageType.Embedded;
                        property.TypeName = CreateMgmtImageType().Name;
                        properties.Add(property);
                    }
                    else if (field.Type == ERPDataType.Multiline) // Multiline property.
                    {
                        // Multiline fields share one helper type that holds the row key and column
                        // name.
                        property.Type = PropertyType.Relation;
                        property.ImageType = FieldImageType.Multiline;
                        property.TypeName = CreateMgmtMultilineType().Name;
                        properties.Add(property);
                    }
                    else if (field.Type != ERPDataType.Enumeration)
                    {
                        // Remaining field types are mapped through TypeHelpers, with Nullable
                        // unwrapped the same way as enumerations.
                        var type = TypeHelpers.ToType(field.Type);
                        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                        {
                            type = type.GetGenericArguments()[0];
                            property.Type = PropertyType.NullableSimple;
                        }
                        else
                        {
                            property.Type = PropertyType.Simple;
                        }
                        property.TypeName = type.FullName;
                        // System fields are kept out of the direct property list so the designer
                        // shows them under one grouping node.
                        if (field.IsSystemField)
                        {
                            systemProperties.Add(property);
                        }
                        else
                        {
                            properties.Add(property);
                        }
                    }
                }
                // A grouping relation is added only when the table has system fields; its type is
                // reused across tables with the same set of fields.
                if (systemProperties.Count > 0)
                {
                    var systemProperty = CreateGroupingType(systemProperties);
                    properties.Add(new MetadataProperty()
                    {
                        Name = xReportDataSourceHelper.CCSystemFields,
                        DisplayName = tr._("System Data"),
                        Type = PropertyType.Relation,
                        ImageType = FieldImageType.Generated,
                        TypeName = systemProperty.Name
                    });
                }
                // Properties are assigned after all fields are processed, so a type reached
                // through a cycle has no properties until its own CreateFields call finishes.
                ownerType.Properties = properties.ToArray();
            }

            // Creates a incomplete (metadata) type representing metadata for ERPMultilineText.
            MetadataType CreateMgmtMultilineType()
            {
                // Art is the alias for ReportArgs; looking up by fixed name makes the multiline
                // helper type a single shared instance.
                var multilineType = mgmtList.FirstOrDefault(nn => nn.Name == Art.ERPReports + "Multiline");
                if (multilineType == null)
                {
                    multilineType = new MetadataType();
                    multilineType.Name = Art.ERPReports + "Multiline";
                    var properties = new List<MetadataProperty>();
                    properties.Add(new MetadataProperty() { Name = ReportArgs.TableFieldPK, DisplayName = tr._("Row key"), Type = PropertyType.Simple, TypeName = typeof(string).FullName });
                    properties.Add(new MetadataProperty() { Name = ReportArgs.TableFieldColumnName, DisplayName = tr._("Column Name"), Type = PropertyType.Simple, TypeName = typeof(string).FullName });
                    multilineType.Properties = properties.ToArray();
                    mgmtList.Add(multilineType);
                }
                return multilineType;
            }

            // Creates a incomplete (metadata) type representing metadata for ERPImages.
            MetadataType CreateMgmtImageType()
            {
                // Same lookup-then-create pattern as the multiline type, so there is only one
                // image helper type per data source.
                var imageType = mgmtList.FirstOrDefault(d => d.Name == Art.ERPReports + "Image");
                if (imageType == null)
                {
                    imageType = new MetadataType();
                    imageType.Name = Art.ERPReports + "Image";
                    var properties = new List<MetadataProperty>();
                    properties.Add(new MetadataProperty() { Name = ReportArgs.TableFieldHandle, DisplayName = tr._("Handle"), Type = PropertyType.Simple, TypeName = typeof(string).FullName });
                    properties.Add(new MetadataProperty() { Name = ReportArgs.TableFieldColumnName, DisplayName = tr._("Column Name"), Type = PropertyType.Simple, TypeName = typeof(string).FullName });
                    properties.Add(new MetadataProperty() { Name = ReportArgs.TableFieldImage, DisplayName = tr._("Image data"), Type = PropertyType.Simple, TypeName = typeof(byte[]).FullName });
                    imageType.Properties = properties.ToArray();
                    mgmtList.Add(imageType);
                }
                return imageType;
            }

            // Creates or reuses a grouping type holding the given system field properties.
            MetadataType CreateGroupingType(List<MetadataProperty> properties)
            {
                // Reuses an existing group whose members match by name, type, type name and
                // display name, compared after sorting both sides by name so field order doesn't
                // matter.
                var property = mgmtList.FirstOrDefault(nn => nn.Name.StartsWith(Art.ERPReports + "Group") && nn.Properties.OrderBy(x => x.Name).SequenceEqual(properties.OrderBy(x => x.Name), new CheckMetadataTypeMembersAreSameAndIgnoreType()));
                if (property == null)
                {
                    property = new MetadataType();
                    // The name uses the current mgmtList count. For example, with the image and
                    // multiline types already present, the new group is named ERPReports plus
                    // "Group2". Names stay unique because the list only grows.
                    property.Name = Art.ERPReports + "Group" + mgmtList.Count();
                    property.Properties = properties.ToArray();
                    mgmtList.Add(property);
                }
                return property;
            }
        }

        /// <summary>
        /// A relation binding collected while converting version 1.0 bindings.
        /// </summary>
        private sealed class ReportConversionPathBinding
        {
            /// <summary>
            /// Holds the key column of the table that owns the relation, not a table; its Table
            /// property tells which DataTable the relation starts from.
            /// </summary>
            public DataColumn ReferencedTable;
            public string FieldTable;
            public string Field;
            /// <summary>
            /// Suffix appended to Field when the key column is looked up in the detail table; it is
            /// empty unless the relation path loops back to the owning table.
            /// </summary>
            public string ReferencedColumnName;
            public string OldPath;
            public string OldTooltip;
            public string NewPath;
        }

        /// <summary>
        /// A table and one of its columns along a relation path.
        /// </summary>
        private sealed class MgmtTableAddonColumnData
        {
            public MgmtTableWrapperBase Table;
            public MgmtFieldWrapperBase Column;
        }

        #region hashhelper
        /// <summary>
        /// Compares metadata properties by name, type, type name and display name, used for grouping 'CCSystemFields'.
        /// </summary>
        private class CheckMetadataTypeMembersAreSameAndIgnoreType : IEqualityComparer<MetadataProperty>
        {
            /// <summary>
            /// ImageType is not compared, so two properties that differ only in how they render
            /// still count as equal.
            /// </summary>
            public bool Equals(MetadataProperty x, MetadataProperty y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                if (x is null || y is null)
                {
                    return false;
                }
                return x.Name == y.Name && x.Type == y.Type && x.TypeName == y.TypeName && x.DisplayName == y.DisplayName;
            }
            public int GetHashCode(MetadataProperty product)
            {
                // Hashing by Name alone matches Equals, since equal properties always share a
                // Name; a null Name falls back to the object's own hash.
                return product.Name?.GetHashCode() ?? product.GetHashCode();
            }
        }
        #endregion
    }
}
