/*
 * Converts between a DataSet schema and a plain description made only of fields. GetMetadata reads
 * each table's name, its column names and type full names, and its relations; for a NamedDataSet
 * it also reads the source display name and the field-name rules. CreateDataSource reverses this:
 * it builds a NamedDataSet whose tables each hold one sample row, then adds the relations and the
 * field-name rules. Type names written by GetColumns are resolved again by GetColumnType.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace MelnoTec.Reporting
{
    class Metadata
    {
        public string SourceName;
        public MetadataTable[] Tables;
        public MetadataRelation[] Relations;
        public DisplayName[] DisplayNames;

        /// <summary>
        /// Returns null when Tables is null. Relations and display names are added only after every
        /// table exists, because relations look tables up by name.
        /// </summary>
        public DataSet CreateDataSource()
        {
            if(Tables == null)
            {
                return null;
            }

            NamedDataSet dataset = new NamedDataSet(SourceName);
            foreach(MetadataTable metatable in Tables)
            {
                // A table name that repeats within Tables makes Add throw.
                DataTable tbl = dataset.Tables.Add(metatable.Name);

                // Sample values are collected in the same order the columns are added, so the
                // array in the row lines up with the columns.
                List<object> dataRow = new List<object>();
                foreach(var metacolumn in metatable.Columns)
                {
                    Type colType;
                    object sampleData;
                    GetColumnType(metacolumn, out colType, out sampleData);
                    tbl.Columns.Add(metacolumn.Name, colType);
                    dataRow.Add(sampleData);
                }

                tbl.Rows.Add(dataRow.ToArray());
            }

            if(Relations != null)
            {
                foreach(var rel in Relations)
                {
                    // Columns are resolved by table and column name. The false argument creates no
                    // constraints, so the single sample rows need not satisfy any key.
                    dataset.Relations.Add(rel.Name, rel.ParentColumns.Select(c => dataset.Tables[rel.ParentTable].Columns[c]).ToArray(),
                        rel.ChildColumns.Select(c => dataset.Tables[rel.ChildTable].Columns[c]).ToArray(), false);
                }
            }

            if(DisplayNames != null)
            {
                foreach(var displayName in DisplayNames)
                {
                    // The arguments follow the FieldName constructor order: regex, pattern, name,
                    // matching.
                    dataset.FieldNames.Add(new FieldName(displayName.PathRegex, 
                        displayName.PathPattern, 
                        displayName.Name, 
                        displayName.Matching));
                }
            }

            return dataset;
        }

        private static void GetColumnType(MetadataColumn column, out Type type, out object value)
        {
            // Passing false means a name that can't be resolved yields null instead of throwing.
            // For example, "System.String" gives the column name as the sample, "System.Int32"
            // gives 0, and "System.Byte[]" gives DBNull.
            type = Type.GetType(column.Type, false);
            if(type == typeof(string))
            {
                // String columns use their own name as the sample value, so the sample data shows
                // which field is which.
                value = column.Name;
                return;
            }

            if(type == null)
            {
                // An unresolved type becomes a string column holding DBNull.
                type = typeof(string);
                value = DBNull.Value;
                return;
            }

            if(type.IsValueType)
            {
                // A value type gets its default instance, such as 0 for Int32 or false for
                // Boolean.
                value = Activator.CreateInstance(type);
                return;
            }
            value = DBNull.Value;
        }

        /// <summary>
        /// meta data of an db schema
        /// </summary>
        public static Metadata GetMetadata(DataSet ds)
        {
            // A null input gives null, not an empty Metadata.
            if (ds == null)
                return null;
            Metadata meta = new Metadata();
            // This default stays only when ds is not a NamedDataSet.
            meta.SourceName = "source";


            List<MetadataTable> tables = new List<MetadataTable>();
            foreach (DataTable table in ds.Tables.Cast<DataTable>())
            {
                MetadataTable metaTabe = new MetadataTable();
                metaTabe.Name = table.TableName;

                metaTabe.Columns = GetColumns(table);
                tables.Add(metaTabe);
            }

            meta.Tables = tables.ToArray();
            // Relations keep only names. CreateDataSource rebuilds them without constraints.
            meta.Relations = ds.Relations.Cast<DataRelation>().Select(c => new MetadataRelation
            {
                Name = c.RelationName,
                ParentTable = c.ParentTable.TableName,
                ParentColumns = c.ParentColumns.Select(x => x.ColumnName).ToArray(),
                ChildTable = c.ChildTable.TableName,
                ChildColumns = c.ChildColumns.Select(x => x.ColumnName).ToArray()
            }).ToArray();

            // For any other DataSet, DisplayNames stays null, and CreateDataSource then adds no
            // field-name rules.
            if(ds is NamedDataSet)
            {
                NamedDataSet namedDataSet = (NamedDataSet)ds;
                meta.SourceName = namedDataSet.GetDataSourceDisplayName();
                meta.DisplayNames = namedDataSet.FieldNames.Select(c => new DisplayName()
                {
                    PathRegex = c.RegexStr,
                    Name = c.Name,
                    Matching = c.Matching,
                    PathPattern = c.Pattern
                }).ToArray();
            }

            return meta;
        }

        private static MetadataColumn[] GetColumns(DataTable table)
        {
            List<MetadataColumn> cols = new List<MetadataColumn>();
            foreach (DataColumn c in table.Columns.Cast<DataColumn>())
            {
                MetadataColumn metaCol = new MetadataColumn();
                metaCol.Name = c.ColumnName;
                // Stores FullName, such as "System.Int32", which GetColumnType later passes to
                // Type.GetType.
                metaCol.Type = c.DataType.FullName;

                cols.Add(metaCol);
            }
            return cols.ToArray();
        }
    }

    class MetadataTable
    {
        public string Name;
        public MetadataColumn[] Columns;
    }

    class MetadataColumn
    {
        public string Name;
        public string Type;
    }

    class MetadataRelation
    {
        public string Name;
        public string ParentTable;
        public string[] ParentColumns;
        public string ChildTable;
        public string[] ChildColumns;
    }

    public class MetadataType
    {
        public string Name;
        public MetadataProperty[] Properties;
    }

    public class MetadataProperty
    {
        public string Name;
        public string DisplayName;
        public string TypeName;
        public PropertyType Type;
        public FieldImageType ImageType;
    }

    /// <summary>
    /// Holds one field-name rule in flat form. Each field maps to the FieldName property of the
    /// same meaning.
    /// </summary>
    class DisplayName
    {
        public string PathPattern;
        public MatchingType Matching;
        public string Name;
        public string PathRegex;
    }
}
