/*
 * Presents an entity's per-language property values as an editable grid and writes edits back to
 * the entity. Properties whose options carry both a language and a field entry are translations of
 * that field. Update builds one string column per translated field and one row per culture. The
 * first row is a read-only default row holding the untranslated values. Edits reach the entity
 * through the table's ColumnChanged event, while changes to the parent's own string properties are
 * mirrored into the default row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityEditTranslationsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Language cell value for a row; a null culture marks the default row, which is why the
        /// grid shows a placeholder instead of a culture name.
        /// </summary>
        internal class CultureWrapper
        {
            public CultureInfo CultureInfo { get; }
            internal CultureWrapper(CultureInfo cultureInfo)
            {
                this.CultureInfo = cultureInfo;
            }

            public override string ToString()
            {
                if (this.CultureInfo == null)
                {
                    return "[Default]";
                }
                return this.CultureInfo.DisplayName;
            }
        }

        /// <summary>
        /// Option keys on an entity property: the language key holds a culture name such as
        /// "de-DE", and the field key names the field the property translates.
        /// </summary>
        private const string languageOption = "__language";
        private const string fieldOption = "__field";
        private const string transPrefix = "__trans";
        internal const string LanguageFieldName = "__trans" + "_language";
        private const string IsReadOnlyFieldName = "__trans" + "_IsReadOnly";
        private EntityPropertyList m_Parent;
        private DataTable m_DataTable = new DataTable();
        /// <summary>
        /// FixedTopRows must exist before Update runs, because Update clears it; Update is called
        /// here so the grid has columns and rows at once.
        /// </summary>
        public EntityEditTranslationsModel(EntityPropertyList parent)
        {
            this.m_Parent = parent;
            this.FixedTopRows = new ObservableCollection<DataRowView>();
            this.m_Parent.Model.PropertyChanged += this.Model_PropertyChanged;
            this.Update();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private MelnoTec.ERP.Connection.ERPEntity m_Entity;
        private bool m_HasChanges;
        /// <summary>
        /// Besides notifying its own listeners, the setter marks the parent property list as
        /// changed, so a translation edit counts as a change of the whole entity.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return this.m_HasChanges;
            }
            set
            {
                this.m_HasChanges = true;
                this.m_Parent.HasChanges = true;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasChanges"));
            }
        }
        public DataTable DataTable
        {
            get
            {
                return this.m_DataTable;
            }
        }
        public TranslationGridColumn[] GridColumns { get; private set; }
        public ObservableCollection<DataRowView> FixedTopRows { get; private set; }
        public TranslationFormatCondition[] FormatConditions { get; private set; }
        private double? m_MaxWidth;
        /// <summary>
        /// Falls back to the model's dialog width until a usable narrowed width has been stored by
        /// Model_PropertyChanged.
        /// </summary>
        public double MaxWidth
        {
            get
            {
                if (this.m_MaxWidth.HasValue)
                {
                    return this.m_MaxWidth.Value;
                }
                return this.m_Parent.Model.DialogWidth;
            }
        }
        /// <summary>
        /// Narrows the grid to the dialog width minus 28, e.g. a width of 600 gives 572. A result
        /// of zero or less is not stored, so the previous width stays in use, but listeners are
        /// still told to re-read MaxWidth.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DialogWidth")
            {
                double? maxWidth = this.m_Parent.Model.DialogWidth;
                if (maxWidth.HasValue)
                {
                    maxWidth = maxWidth.GetValueOrDefault() - 28;
                }
                if ((maxWidth ?? 0) > 0)
                {
                    this.m_MaxWidth = maxWidth;
                }
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MaxWidth)));
            }
        }
        /// <summary>
        /// Builds the grid's column and format-condition arrays from the current entity, so
        /// m_Entity must be assigned first. Every column gets a matching "IsReadOnly" condition.
        /// </summary>
        private void InitGridColumns()
        {
            List<TranslationGridColumn> columns = new List<TranslationGridColumn>();
            List<TranslationFormatCondition> conditions = new List<TranslationFormatCondition>();

            // Language column stays pinned to the left and can never be edited, since it
            // identifies the row.
            columns.Add(new TranslationGridColumn()
            {
                Header = MelnoTec.Common.tr._("Language"),
                Fixed = FixedStyle.Left,
                FieldName = LanguageFieldName,
                Width = new GridColumnWidth(
                    200,
                    GridColumnUnitType.Pixel
                ),
                ReadOnly = true
            });
            conditions.Add(new TranslationFormatCondition()
            {
                FieldName = LanguageFieldName,
                Expression = "IsReadOnly"
            });
            if (this.m_Entity != null)
            {
                foreach (ERPEntityPropertyBase prop in this.m_Entity.Properties)
                {
                    if (prop.Options.ContainsKey(languageOption) && prop.Options.ContainsKey(fieldOption))
                    {
                        string fieldName = prop.Options[fieldOption];
                        // Several translation properties share one field (one per language); only
                        // the first one met creates the column, so its read-only flag decides for
                        // all languages.
                        if (columns.Any(a => a.FieldName == fieldName))
                        {
                            continue;
                        }
                        TranslationGridColumn gridColumn = new TranslationGridColumn()
                        {
                            Header = this.m_Parent.FirstOrDefault(a => a.FieldName == fieldName)?.DisplayName ?? string.Empty,
                            FieldName = fieldName,
                            Width = new GridColumnWidth(
                                200,
                                GridColumnUnitType.Pixel
                            ),
                            ReadOnly = this.m_Parent.Model.IsReadOnly || prop.IsReadOnly,
                        };
                        // Watching the parent's property lets property_PropertyChanged copy edits
                        // made in the ordinary form into the default row.
                        EntityPropertyModelBase property = this.m_Parent.FirstOrDefault(a => a.FieldName == fieldName);
                        if (property != null)
                        {
                            property.PropertyChanged += property_PropertyChanged;
                            gridColumn.DataType = property.DataType;
                        }
                        
                        columns.Add(gridColumn);
                        conditions.Add(new TranslationFormatCondition()
                        {
                            FieldName = fieldName,
                            Expression = "IsReadOnly"
                        });
                    }
                }
            }
            this.FormatConditions = conditions.ToArray();
            this.GridColumns = columns.ToArray();
        }
        /// <summary>
        /// Rebuilds the whole table from the first entity of the model and publishes the new
        /// instance through PropertyChanged. Columns and rows are derived from the same options as
        /// InitGridColumns, so both stay aligned.
        /// </summary>
        internal void Update()
        {
            this.m_Entity = this.m_Parent?.Model?.Entities?.FirstOrDefault();
            this.FixedTopRows.Clear();

            this.InitGridColumns();

            // A fresh table is created each time, so handlers on the old table no longer reach
            // SetValue.
            this.m_DataTable = new DataTable();
            this.m_DataTable.Columns.Add(new DataColumn()
            {
                DataType = typeof(CultureWrapper),
                ColumnName = LanguageFieldName
            });
            this.m_DataTable.Columns.Add(
                new DataColumn()
                {
                    DataType = typeof(bool),
                    ColumnName = IsReadOnlyFieldName
                }
            );

            // Cells are typed string regardless of the property type; SetValue converts the text
            // back when it is written to the entity.
            if (this.m_Entity != null)
            {
                foreach (ERPEntityPropertyBase prop in this.m_Entity.Properties)
                {
                    if (prop.Options.ContainsKey(languageOption) && prop.Options.ContainsKey(fieldOption))
                    {
                        string fieldName = prop.Options[fieldOption];
                        if (this.m_DataTable.Columns.Contains(fieldName))
                        {
                            continue;
                        }
                        this.m_DataTable.Columns.Add(new DataColumn()
                        {
                            DataType = typeof(string),
                            ColumnName = fieldName
                        });
                    }
                }
            }

            // Default row first, then one row per culture, so the default row is always row zero,
            // which property_PropertyChanged relies on.
            this.CreateRow(null, true);
            foreach (CultureInfo cultureInfo in this.GetTranslationCultureInfos())
            {
                this.CreateRow(cultureInfo, false);
            }
            
            // Subscribed only after all rows are filled, so loading the initial values does not
            // call SetValue or raise HasChanges.
            this.m_DataTable.ColumnChanged += this.DataTable_ColumnChanged;

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataTable)));
        }
        /// <summary>
        /// Routes a cell edit to the entity property for that row's culture and column; the default
        /// row's null culture targets the untranslated property.
        /// </summary>
        private void DataTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            this.SetValue(
                (e.Row[LanguageFieldName] as CultureWrapper)?.CultureInfo,
                e.Column.ColumnName,
                e.ProposedValue
            );
        }
        /// <summary>
        /// Fills only columns that match a property of the parent list; other columns of the new
        /// row keep no value.
        /// </summary>
        private void CreateRow(CultureInfo cultureInfo, bool isReadOnly)
        {
            DataRow row = this.m_DataTable.NewRow();
            row[LanguageFieldName] = new CultureWrapper(cultureInfo);
            row[IsReadOnlyFieldName] = isReadOnly;
            foreach (EntityPropertyModelBase prop in this.m_Parent)
            {
                if (!this.m_DataTable.Columns.Contains(prop.FieldName))
                {
                    continue;
                }
                row[prop.FieldName] = this.GetValue(cultureInfo, prop.FieldName);
            }
            this.m_DataTable.Rows.Add(row);
        }
        /// <summary>
        /// Null when the entity has no property for this culture and field.
        /// </summary>
        private object GetValue(CultureInfo cultureInfo, string fieldName)
        {
            return this.GetProperty(cultureInfo, fieldName)?.GetValueAsObject();
        }
        /// <summary>
        /// The grid's columns hold text: a text cell is parsed, an empty one is no value, and any
        /// other value is taken as it is.
        /// </summary>
        private static T? ParseCell<T>(object value, Func<string, T> parse) where T : struct
        {
            return value is string text ? (string.IsNullOrEmpty(text) ? (T?)null : parse(text)) : value as T?;
        }

        /// <summary>
        /// Converts the cell value to the type of the matching entity property and assigns it only
        /// when it differs, setting HasChanges in that case. A parse failure or an unsupported
        /// property type throws inside the try, is logged, and leaves the property unchanged.
        /// </summary>
        private void SetValue(CultureInfo cultureInfo, string fieldName, object value)
        {
            try
            {
                ERPEntityPropertyBase property = this.GetProperty(cultureInfo, fieldName);
                if (property == null)
                {
                    return;
                }

                bool hasChanged = false;

                if (property is ERPEntityStringProperty strProperty)
                {
                    // A DBNull cell is not a string, so clearing a cell assigns null.
                    string strValue = value as string;
                    hasChanged = strProperty.Value != strValue;
                    if (hasChanged)
                    {
                        strProperty.Value = strValue;
                    }
                }
                else if (property is ERPEntityIntegerProperty intProperty)
                {
                    // Numbers and dates are parsed with the table's locale; e.g. "42" becomes 42,
                    // and an empty cell becomes null.
                    int? intValue = ParseCell(value, text => int.Parse(text, this.m_DataTable.Locale));
                    hasChanged = intProperty.Value != intValue;
                    if (hasChanged)
                    {
                        intProperty.Value = intValue;
                    }
                }
                else if (property is ERPEntityDecimalProperty decimalProperty)
                {
                    decimal? decimalValue = ParseCell(value, text => decimal.Parse(text, this.m_DataTable.Locale));
                    hasChanged = decimalProperty.Value != decimalValue;
                    if (hasChanged)
                    {
                        decimalProperty.Value = decimalValue;
                    }
                }
                else if (property is ERPEntityBooleanProperty boolProperty)
                {
                    bool? boolValue = ParseCell(value, bool.Parse);
                    hasChanged = boolProperty.Value != boolValue;
                    if (hasChanged)
                    {
                        boolProperty.Value = boolValue;
                    }
                }
                else if (property is ERPEntityDateTimeProperty dateProperty)
                {
                    DateTime? dateValue = ParseCell(value, text => DateTime.Parse(text, this.m_DataTable.Locale));
                    // Counts a change when exactly one side has a value, or both have values that
                    // differ; two nulls count as unchanged.
                    hasChanged =
                        dateProperty.Value.HasValue != dateValue.HasValue ||
                        (dateProperty.Value.HasValue && dateProperty.Value != dateValue);
                    if (hasChanged)
                    {
                        dateProperty.Value = dateValue;
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }

                if (hasChanged)
                {
                    this.HasChanges = true;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        /// <summary>
        /// Without a culture the untranslated property is matched by its own FieldName; with one,
        /// both options must match, comparing the culture's Name with the language option.
        /// </summary>
        private ERPEntityPropertyBase GetProperty(CultureInfo cultureInfo, string fieldName)
        {
            if (cultureInfo == null)
            {
                return this.m_Entity?.Properties?.FirstOrDefault(a => a.FieldName == fieldName);
            }
            return this.m_Entity?.Properties?.FirstOrDefault(
                a => a.Options.ContainsKey(languageOption) 
                    && a.Options.ContainsKey(fieldOption)
                    && a.Options[languageOption] == cultureInfo.Name
                    && a.Options[fieldOption] == fieldName
            );
        }
        /// <summary>
        /// Collects distinct cultures in order of first appearance. Only the language option is
        /// checked here, so a property lacking a field option still adds a row. An unknown culture
        /// name makes the CultureInfo constructor throw.
        /// </summary>
        private IList<CultureInfo> GetTranslationCultureInfos()
        {
            List<CultureInfo> cultureInfos = new List<CultureInfo>();

            if (this.m_Entity != null)
            {
                foreach (ERPEntityPropertyBase prop in this.m_Entity.Properties)
                {
                    if (prop.Options.ContainsKey(languageOption))
                    {
                        CultureInfo cultureInfo = new CultureInfo(prop.Options[languageOption]);
                        if (!cultureInfos.Contains(cultureInfo))
                        {
                            cultureInfos.Add(cultureInfo);
                        }
                    }
                }
            }

            return cultureInfos;
        }

        /// <summary>
        /// Mirrors a change of a parent string property into the default row. Only row zero is
        /// inspected, and it is written only when its culture is null, so translated rows are never
        /// touched. The write raises ColumnChanged, which passes the value on to SetValue.
        /// </summary>
        private void property_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.m_DataTable == null)
            {
                return;
            }
            // An empty property name is treated as a change of every property, so the value is
            // copied too.
            if (string.IsNullOrEmpty(e?.PropertyName) || e?.PropertyName == nameof(PrimitiveProperty<ERPEntityStringProperty, string>.Value))
            {
                PrimitiveProperty<ERPEntityStringProperty, string> prop = sender as PrimitiveProperty<ERPEntityStringProperty, string>;
                if (prop != null)
                {
                    if (this.m_DataTable.Columns.Contains(prop.FieldName))
                    {
                        foreach (DataRow row in this.m_DataTable.Rows)
                        {
                            if (!(row[LanguageFieldName] is CultureWrapper cultureWrapper) || cultureWrapper.CultureInfo != null)
                            {
                                break;
                            }
                            row[prop.FieldName] = prop.Value;
                            break;
                        }
                    }
                }
            }
        }
    }
}
