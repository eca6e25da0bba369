/*
 * Wraps one model PivotField as a DevExpress pivot grid field. The constructor copies the model's
 * settings onto the grid properties. GetField copies the grid's current state back into a clone of
 * the model. A PivotGridFieldExConfig companion, created first, recomputes its option lists
 * whenever Area or Visible changes. The cell format is switched whenever SummaryType changes.
 */
using System.Windows;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.PivotGrid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
	public class PivotGridFieldEx : PivotGridField
	{
		private const int HIDDEN_INDEX = -1;
		private readonly Models.PivotField m_field;

		internal PivotGridFieldEx(PivotGridControl parent, Models.PivotField field)
		{
			m_field = field;
			PivotGrid = parent;
			// This must be assigned before Area, Visible and SummaryType are set, because those
			// setters raise OnPropertyChanged, which calls into FieldConfig.
			FieldConfig = new PivotGridFieldExConfig(this, field);
			Name = m_field.Id;
			FieldName = m_field.FieldName;
			Area = PivotTypeConversions.ToDX(m_field.FieldArea);
			AreaIndex = m_field.FieldAreaIndex;
			Caption = m_field.DisplayName;
			// A model area of None means the field is hidden, and GetField maps a hidden field
			// back to None.
			Visible = m_field.FieldArea != Models.PivotFieldArea.None;
			GroupInterval = PivotTypeConversions.ToDX(m_field.GroupInterval);
			ShowGroupIntervalName = m_field.ShowGroupIntervalName;
			// These three flags are the inverse of the model's Visible flag, not of the grid's
			// Visible property.
			ShowInPrefilter = !m_field.Visible;
			ShowInExpressionEditor = !m_field.Visible;
			ShowInCustomizationForm = !m_field.Visible;
			SortOrder = PivotTypeConversions.ToDX(m_field.SortOrder);
			SummaryType = PivotTypeConversions.ToDX(m_field.SummaryType);
			ShowSummaryTypeName = m_field.ShowSummaryTypeName;
			TopValueShowOthers = m_field.TopValueShowOthers;

			// This runs once more after all properties are set, so the option lists reflect the
			// final Area and data type.
			FieldConfig.UpdateConfigParameters();
			UpdateFormat();
		}

		/// <summary>
		/// config for combobox sources, and visibility of config buttons
		/// </summary>
		public PivotGridFieldExConfig FieldConfig { get; }

		internal void LoadAreaIndex()
		{
			if (Visible)
			{
				AreaIndex = m_field.FieldAreaIndex;
			}
			else
			{
				// Hidden fields get -1 instead of their stored index.
				AreaIndex = HIDDEN_INDEX;
			}
		}
		public PivotGridControl PivotGrid { get; }
		public Models.PivotField GetField()
		{
			// The model is cloned, so m_field itself is never overwritten here. Values the config
			// writes straight into m_field, such as ShowTopValues and TopValueCount, reach the
			// result through this clone.
			Models.PivotField field = m_field.Clone();
			field.Id = Name;
			field.FieldName = FieldName;
			field.FieldArea = Visible ? PivotTypeConversions.FromDX(Area) : Models.PivotFieldArea.None;
			field.FieldAreaIndex = AreaIndex;
			field.DisplayName = Caption;
			field.GroupInterval = PivotTypeConversions.FromDX(GroupInterval);
			field.ShowGroupIntervalName = ShowGroupIntervalName;
			field.SortOrder = PivotTypeConversions.FromDX(SortOrder);
			// This is null when no sort-by field is set.
			field.SortByFieldId = SortByField?.Name;
			field.ShowSummaryTypeName = ShowSummaryTypeName;
			field.TopValueShowOthers = TopValueShowOthers;
			field.SummaryType = PivotTypeConversions.FromDX(SummaryType);
			return field;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if(e.Property == AreaProperty || e.Property == VisibleProperty)
			{
				FieldConfig.UpdateConfigParameters();
			}
			if(e.Property == SummaryTypeProperty)
			{
				UpdateFormat();
			}
		}

		private void UpdateFormat()
		{
			if(SummaryType == FieldSummaryType.Count)
			{
				// Count summaries drop the model's format, while every other summary type uses
				// m_field.Format.
				CellFormat = null;
				return;
			}

			CellFormat = m_field.Format;
		}
	}
}
