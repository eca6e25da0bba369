/*
 * Prepares pivot state for a given set of columns. The Clone methods deep-copy pivot models by a
 * Json.NET serialize and deserialize round trip, and InitializeFrom works on such a copy: it drops
 * fields whose column is gone, collapses duplicate hidden entries and adds a field-list entry per
 * remaining column. Types and formats come from GetPivotDataType and UpdateFieldDataType, while
 * GetNewId keeps Ids unique by extending the set it is given.
 */
using System;
using System.ComponentModel;
using System.Linq;

using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using MelnoTec.ERP.Connection;

using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
	internal static class PivotStateExtensions
	{
		/// <summary>
		/// The copy is rebuilt from JSON, so only members Json.NET serializes carry over; null
		/// input gives null. The other three overloads work the same way.
		/// </summary>
		public static PivotConfiguration Clone(this PivotConfiguration source)
		{
			if (source == null)
				return null;

			return JsonConvert.DeserializeObject<PivotConfiguration>(JsonConvert.SerializeObject(source));
		}

		public static PivotViewConfiguration Clone(this PivotViewConfiguration source)
		{
			if (source == null)
				return null;

			return JsonConvert.DeserializeObject<PivotViewConfiguration>(JsonConvert.SerializeObject(source));
		}

		public static PivotState Clone(this PivotState source)
		{
			if (source == null)
				return null;

			return JsonConvert.DeserializeObject<PivotState>(JsonConvert.SerializeObject(source));
		}

		public static PivotDiagramModel Clone(this PivotDiagramModel source)
		{
			if (source == null)
				return null;

			return JsonConvert.DeserializeObject<PivotDiagramModel>(JsonConvert.SerializeObject(source));
		}

		/// <summary>
		/// Leaves source untouched by working on a clone, or on an empty state when source is null.
		/// columns is enumerated several times, and Select throws if it is null.
		/// </summary>
		public static PivotState InitializeFrom(this PivotState source, System.Collections.Generic.IEnumerable<IColumnInfo> columns)
		{
			PivotState tmp;
			if (source == null)
			{
				tmp = new PivotState();
				tmp.Fields = new System.Collections.ObjectModel.ObservableCollection<PivotField>();
			}
			else
			{
				tmp = source.Clone();
			}

			System.Collections.Generic.HashSet<string> allFieldNames = new System.Collections.Generic.HashSet<string>(columns.Select(a => a.FieldName));
			// Despite its name, this set collects names of hidden fields (Visible false); it
			// drives duplicate removal and which columns get no new entry.
			System.Collections.Generic.HashSet<string> visibleFields = new System.Collections.Generic.HashSet<string>();
			System.Collections.Generic.HashSet<string> existingIds = new System.Collections.Generic.HashSet<string>();
			// ToArray takes a snapshot so fields can be removed from the collection inside the
			// loop.
			foreach(var field in tmp.Fields.ToArray())
			{
				if (!allFieldNames.Contains(field.FieldName))
				{
					// the field does not exist
					tmp.Fields.Remove(field);
				}
				else
				{
					// The Id is recorded before a duplicate is dropped, so GetNewId also avoids
					// Ids of removed duplicates.
					existingIds.Add(field.Id);
					if (!field.Visible)
					{
						// Only the first hidden entry per name survives; visible entries are never
						// removed here, whatever their count.
						if (visibleFields.Contains(field.FieldName))
							tmp.Fields.Remove(field);
						else
							visibleFields.Add(field.FieldName);
					}

					var colInfo = columns.First(a => a.FieldName == field.FieldName);
					UpdateFieldDataType(field, colInfo);
				}
			}

			// skip the fields that already have a hidden entry
			allFieldNames.ExceptWith(visibleFields);

			// add all missing fields
			foreach (var name in allFieldNames)
			{
				// Remaining names have no hidden entry, including names with only visible entries,
				// so each gets a new field; First finds a match because every name came from
				// columns.
				var colInfo = columns.First(a => a.FieldName == name);
				var field = new PivotField();
				field.Id = GetNewId(existingIds, colInfo.FieldName);
				field.FieldArea = PivotFieldArea.FieldList;
				field.FieldName = colInfo.FieldName;
				field.DisplayName = colInfo.DisplayName;
				field.DataType = GetPivotDataType(colInfo);
				tmp.Fields.Add(field);
			}

			return tmp;
		}

		/// <summary>
		/// Tries Id_ plus name first, then name_1, name_2 and so on without the prefix; with
		/// Id_Amount and Amount_1 used, Amount yields Amount_2. The result is added to used so
		/// later calls skip it.
		/// </summary>
		public static string GetNewId(System.Collections.Generic.HashSet<string> used, string name)
		{
			var id = "Id_" + name;
			var count = 1;
			while (used.Contains(id))
				id = string.Format("{0}_{1}", name, count++);

			used.Add(id);
			return id;
		}

		/// <summary>
		/// Applies a standard .NET format per resolved type: g, d or T for the date and time kinds,
		/// and for Int and Double the column's configured format, falling back to N. Decimal and
		/// the listed text-like types keep their existing Format.
		/// </summary>
		private static void UpdateFieldDataType(PivotField field, IColumnInfo col)
		{
			switch(GetPivotDataType(col))
			{
				case ERPDataType.DateTime:
					// format is taken from the application settings
					field.Format = "g";
					break;
				case ERPDataType.Date:
					// format is taken from the application settings
					field.Format = "d";
					break;
				case ERPDataType.Time:
					// format is taken from the application settings
					field.Format = "T";
					break;
				case ERPDataType.Int:
				case ERPDataType.Double:
					field.Format = col.Config.GetStringValue(Constants.DisplayTextFormatString, null);
					if (string.IsNullOrEmpty(field.Format))
						field.Format = "N";
					break;
				case ERPDataType.String:
				case ERPDataType.Blob:
				case ERPDataType.Image:
				case ERPDataType.File:
				case ERPDataType.HTML:
				case ERPDataType.Mail:
				case ERPDataType.URL:
				case ERPDataType.Bool:
					break;
			}

			field.DisplayName = col.DisplayName;
			field.DataType = GetPivotDataType(col);
		}

		/// <summary>
		/// Non-derived columns keep their declared type. Derived ones map from storage type: Date
		/// storage resolves to DateTime, Time or otherwise Date from the configured date type; Blob
		/// storage resolves to Mail, URL or otherwise String; unlisted storage types become String.
		/// </summary>
		private static ERPDataType GetPivotDataType(IColumnInfo column)
		{
			ERPDataType rc = column.DataType;
			if (column.DataType == ERPDataType.Derived)
			{
				switch (column.StorageType)
				{
					case ERPStorageType.String:
						rc = ERPDataType.String;
						break;
					case ERPStorageType.Date:
						var dateType = Helper.ConvertDateType(column.Config.GetStringValue(ERPExpressionConfiguration.DateTypePropertyName, null));
						switch (dateType)
						{
							case ERPExpressionDateType.DateTime:
								rc = ERPDataType.DateTime;
								break;
							case ERPExpressionDateType.Time:
								rc = ERPDataType.Time;
								break;
							default:
								rc = ERPDataType.Date;
								break;
						}
						break;
					case ERPStorageType.Decimal:
						rc = ERPDataType.Decimal;
						break;
					case ERPStorageType.Float:
						rc = ERPDataType.Double;
						break;
					case ERPStorageType.Int:
						rc = ERPDataType.Int;
						break;
					case ERPStorageType.Blob:
						var displayType = Helper.ConvertDisplayType(column.Config.GetStringValue(ERPExpressionConfiguration.DisplayTypePropertyName, null));
						switch (displayType)
						{
							case ERPExpressionDisplayType.Mail:
								rc = ERPDataType.Mail;
								break;
							case ERPExpressionDisplayType.URL:
								rc = ERPDataType.URL;
								break;
							default:
								rc = ERPDataType.String;
								break;
						}
						break;
					default:
						rc = ERPDataType.String;
						break;
				}
			}

			return rc;
		}
	}
}
