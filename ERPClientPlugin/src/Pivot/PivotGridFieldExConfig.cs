/*
 * Serves as the view model behind a pivot field's settings UI and relays each edit to the owning
 * PivotGridFieldEx and its model PivotField. Grid-backed properties read straight from the parent
 * field and write through PerformChangeValues, which brackets the change in a begin/end update on
 * the grid. Top-value settings are kept in the model and pushed to the grid's TopValueCount.
 * UpdateConfigParameters chooses which option lists and config sections apply, based on the
 * field's area and ERP data type. ParentPorpertyChanged lets outside code re-raise notifications
 * for the properties this class exposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.PivotGrid;
using static MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
	public class PivotGridFieldExConfig : ViewModelBase
	{
		private readonly PivotGridFieldEx m_parent;
		private readonly Models.PivotField m_field;
		/// <summary>
		/// Each entry pairs a label, passed through _, with the grid interval it selects. These
		/// arrays are the item sources offered for dates, times and text.
		/// </summary>
		private static readonly Tuple<string, FieldGroupInterval>[] DateGroupings = new[] {
			Tuple.Create(_("Default"), FieldGroupInterval.Default),
			Tuple.Create(_("< Date and Time"), FieldGroupInterval.Date),
			Tuple.Create(_("Year"), FieldGroupInterval.DateYear),
			Tuple.Create(_("Month and Year"), FieldGroupInterval.DateMonthYear),
			Tuple.Create(_("Quarter and Year"), FieldGroupInterval.DateQuarterYear),
			Tuple.Create(_("Quarter"), FieldGroupInterval.DateQuarter),
			Tuple.Create(_("Month"), FieldGroupInterval.DateMonth),
			Tuple.Create(_("Day"), FieldGroupInterval.DateDay),
		};
		/// <summary>
		/// Holds the date list plus hour, minute and second intervals, offered for time and
		/// timestamp types.
		/// </summary>
		private static readonly Tuple<string, FieldGroupInterval>[] DateTimeGroupings = new[] {
			Tuple.Create(_("Default"), FieldGroupInterval.Default),
			Tuple.Create(_("< Date and Time"), FieldGroupInterval.Date),
			Tuple.Create(_("Year"), FieldGroupInterval.DateYear),
			Tuple.Create(_("Month and Year"), FieldGroupInterval.DateMonthYear),
			Tuple.Create(_("Quarter and Year"), FieldGroupInterval.DateQuarterYear),
			Tuple.Create(_("Quarter"), FieldGroupInterval.DateQuarter),
			Tuple.Create(_("Month"), FieldGroupInterval.DateMonth),
			Tuple.Create(_("Day"), FieldGroupInterval.DateDay),
			Tuple.Create(_("Date and Hour"), FieldGroupInterval.DateHour),
			Tuple.Create(_("Date, Hour and Minute"), FieldGroupInterval.DateHourMinute),
			Tuple.Create(_("Date, Hour, Minute and Second"), FieldGroupInterval.DateHourMinuteSecond),
			Tuple.Create(_("Hour"), FieldGroupInterval.Hour),
			Tuple.Create(_("Minute"), FieldGroupInterval.Minute),
			Tuple.Create(_("Second"), FieldGroupInterval.Second),
		};
		private static readonly Tuple<string, FieldGroupInterval>[] StringGroupings = new[] {
			Tuple.Create(_("Default"), FieldGroupInterval.Default),
			Tuple.Create(_("Alphabetically"), FieldGroupInterval.Alphabetical),
		};
		private static readonly Tuple<string, FieldSummaryType>[] DefaultSummaryTypes = new[] {
			Tuple.Create(_("Sum"), FieldSummaryType.Sum),
			Tuple.Create(_("Count"), FieldSummaryType.Count),
			Tuple.Create(_("Minimum"), FieldSummaryType.Min),
			Tuple.Create(_("Maximum"), FieldSummaryType.Max),
			Tuple.Create(_("Average"), FieldSummaryType.Average),
		};
		/// <summary>
		/// Holds the names of all public instance properties, found by reflection once per type, so
		/// ParentPorpertyChanged forwards only names this class really has.
		/// </summary>
		private static readonly HashSet<string> m_propertyNames = new HashSet<string>(typeof(PivotGridFieldExConfig).GetProperties(BindingFlags.Instance | BindingFlags.Public).Select(property => property.Name));

		public PivotGridFieldExConfig(PivotGridFieldEx parent, Models.PivotField field)
		{
			m_parent = parent;
			m_field = field;
			// Top values start enabled only if the model says so. A count of 0 on the grid leaves
			// values unlimited.
			if (m_field.ShowTopValues)
			{
				m_parent.TopValueCount = m_field.TopValueCount;
			}
			else
			{
				m_parent.TopValueCount = 0;
			}
		}
		/// <summary>
		/// These return the same instance, so separate UI sections can bind to one object under
		/// different names.
		/// </summary>
		public PivotGridFieldExConfig GroupIntervalConfig
		{
			get { return this; }
		}
		public PivotGridFieldExConfig SummaryTypeConfig
		{
			get { return this; }
		}
		public PivotGridFieldExConfig TopValuesConfig
		{
			get { return this; }
		}

		public Tuple<string, FieldGroupInterval>[] GroupIntervalTypes
		{
			// GetValue and SetValue are the ViewModelBase property store, and they raise change
			// notification when a value is set.
			get { return GetValue<Tuple<string, FieldGroupInterval>[]>(nameof(GroupIntervalTypes)); }
			set { SetValue<Tuple<string, FieldGroupInterval>[]>(value, nameof(GroupIntervalTypes)); }
		}
		public Tuple<string, FieldSummaryType>[] SummaryTypes
		{
			get { return GetValue<Tuple<string, FieldSummaryType>[]>(nameof(SummaryTypes)); }
			set { SetValue<Tuple<string, FieldSummaryType>[]>(value, nameof(SummaryTypes)); }
		}

		public FieldGroupInterval GroupInterval
		{
			get { return m_parent.GroupInterval; }
			// The write goes to the parent grid field inside a grid update bracket. The getter
			// reads the parent back.
			set { PerformChangeValues(() => { m_parent.GroupInterval = value; }); }
		}
		public FieldSummaryType SummaryType
		{
			get { return m_parent.SummaryType; }
			set { PerformChangeValues(() => { m_parent.SummaryType = value; }); }
		}
		public bool ShowGroupIntervalName
		{
			get { return m_parent.ShowGroupIntervalName; }
			set { PerformChangeValues(() => { m_parent.ShowGroupIntervalName = value; }); }
		}
		public bool ShowSummaryTypeName
		{
			get { return m_parent.ShowSummaryTypeName; }
			set { PerformChangeValues(() => { m_parent.ShowSummaryTypeName = value; }); }
		}
		public bool HasTopValueConfig
		{
			get { return GetValue<bool>(nameof(HasTopValueConfig)); }
			set { SetValue<bool>(value, nameof(HasTopValueConfig)); }
		}
		public bool TopValueShowOthers
		{
			get { return m_parent.TopValueShowOthers; }
			set { PerformChangeValues(() => { m_parent.TopValueShowOthers = value; }); }
		}
		public bool ShowTopValues
		{
			get { return m_field.ShowTopValues; }
			set
			{
				// The grid gets the stored model count when top values are on and 0 when they are
				// off. The model flag is updated afterwards.
				PerformChangeValues(() =>
				{
					if (value)
					{
						m_parent.TopValueCount = m_field.TopValueCount;
					}
					else
					{
						m_parent.TopValueCount = 0;
					}
				});
				m_field.ShowTopValues = value;
				RaisePropertyChanged();
			}
		}
		public int TopValueCount
		{
			get { return m_field.TopValueCount; }
			set
			{
				// A zero or negative count is stored as 5. For example, setting 0 stores 5 and
				// setting 12 stores 12. The grid is changed only while top values are shown.
				if (value <= 0)
				{
					m_field.TopValueCount = 5;
				}
				else
				{
					m_field.TopValueCount = value;
				}
				
				if (ShowTopValues)
				{
					PerformChangeValues(() =>
					{
						m_parent.TopValueCount = m_field.TopValueCount;
					});
				}

				RaisePropertyChanged();
			}
		}
		public bool HasFieldConfig
		{
			get { return GetValue<bool>(nameof(HasFieldConfig)); }
			set { SetValue<bool>(value, nameof(HasFieldConfig)); }
		}



		public void UpdateConfigParameters()
		{
			// Summary types are offered only in the data area.
			if (m_parent.Area == FieldArea.DataArea)
			{
				SummaryTypes = DefaultSummaryTypes;
			}
			else
			{
				SummaryTypes = null;
			}

			if (m_parent.Area == FieldArea.RowArea || m_parent.Area == FieldArea.ColumnArea)
			{
				// The list is cleared first, so a data type with no match leaves no grouping
				// options.
				GroupIntervalTypes = null;
				// Dates get the date list, times and timestamps get the longer list, and
				// alphanumeric fields get the string list.
				if (m_field.DataType == ERPDataType.t_Datum)
				{
					GroupIntervalTypes = DateGroupings;
				}
				else if (
					m_field.DataType == ERPDataType.t_Zeit ||
					m_field.DataType == ERPDataType.t_Zeitstempel
				)
				{
					GroupIntervalTypes = DateTimeGroupings;
				}
				else if (
					m_field.DataType == ERPDataType.t_AlphaNum ||
					m_field.DataType == ERPDataType.t_AlphaNum
				)
				{
					GroupIntervalTypes = StringGroupings;
				}
			}
			else
			{
				GroupIntervalTypes = null;
			}

			// Top-value and grouping settings apply only to row and column fields.
			HasTopValueConfig = m_parent.Area == FieldArea.RowArea || m_parent.Area == FieldArea.ColumnArea;

			// For example, a data-area field gets summary types and so has config. A filter-area
			// field has no list and no top values, so this is false.
			HasFieldConfig = GroupIntervalTypes != null || SummaryTypes != null || HasTopValueConfig;
		}
		public void ParentPorpertyChanged(string name)
		{
			if (m_propertyNames.Contains(name))
			{
				RaisePropertyChanged(name);
			}
		}

		private void PerformChangeValues(Action action)
		{
			// The action runs only when the owning grid is a PivotGridControlEx. The finally block
			// makes sure the update is ended even if the action throws.
			if(m_parent.PivotGrid is Views.PivotGridControlEx ex)
			{
				ex.SafeBeginUpdate();
				try
				{
					action();
				}
				finally
				{
					ex.SafeEndUpdate();
				}
			}
		}
	}
}
