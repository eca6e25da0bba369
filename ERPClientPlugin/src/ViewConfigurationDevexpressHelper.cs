/*
 * Captures the state of a DevExpress grid and its table view as an ERPViewConfiguration, and
 * applies such a configuration back to a grid. Capturing reads the visible total summaries and the
 * group order from the model's column states. It also reads the filter string and the format
 * conditions, which are serialised to JSON through wrapper objects. Restoring rebuilds the
 * summaries, sets the filter unless the model opts out, and re-applies the format conditions.
 * Summary types are mapped both ways between the DevExpress enum and ERPViewSummaryType, and any
 * unmapped type becomes None.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;

using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class ViewConfigurationDevexpressHelper
    {
        public static ERPViewConfiguration CreateViewConfiguration(this ERPGrid erpGrid, ERPGridModelBase model)
        {
            GridControlEx grid = erpGrid.grid;
            TableView tableView = grid.View;

            var summaryConfiguration = new List<ERPViewSummaryConfiguration>();
            foreach(GridSummaryItem item in grid.TotalSummary)
            {
                // Only visible summary items are saved, so a hidden summary is gone after a save
                // and restore, because restoring clears all totals first.
                if(item.Visible)
                {
                    summaryConfiguration.Add(new ERPViewSummaryConfiguration() { FieldName = item.FieldName, Type = item.SummaryType.ToCommonType(), DisplayFormat = item.DisplayFormat, Column = item.ShowInColumn });
                }
            }

            // Columns with a negative GroupIndex are ungrouped, and the rest are sorted by index.
            // For example, indices 2, 0 and -1 give the field at 0 and then the field at 2, so
            // GroupCount always equals the length of Groups.
            var groups = 
                (from cols in model.GridColumns where cols.ColumnState.GroupIndex >= 0 orderby cols.ColumnState.GroupIndex select cols.FieldName).ToList();

            string filterString = erpGrid.grid.FilterString;


            String formatConditions = null;
            // With no format conditions, FormatConditions stays null, which ApplyFormatConditions
            // treats as clearing all conditions.
            if (tableView.FormatConditions.Count > 0)
            {
                try
                {
                    // Conditions whose wrapper conversion returns null are dropped. The same
                    // serialiser settings are used when ApplyFormatConditions reads the JSON back.
                    formatConditions = Newtonsoft.Json.JsonConvert.SerializeObject(
                        tableView.FormatConditions.OfType<FormatConditionBase>().Select((a) => FormatConditionBaseWrapper.FromDXType(a)).Where(a => a != null).ToList(),
                        ConditionalWrapper.SerialisationSettings
                    );
                }
                catch (Exception ex)
                {
                    // A serialisation error is only logged, so FormatConditions stays null and the
                    // rest of the configuration is still returned.
                    Common.Logging.WriteException(ex);
                }
            }

            var vc = new ERPViewConfiguration()
            {
                ShowSummary = model.ShowSumRow,
                ShowGroupBox = model.AllowGrouping,
                AllowFilter = model.AllowFilter,
                AllowSearch = tableView.ShowSearchPanelMode != DevExpress.Xpf.Grid.ShowSearchPanelMode.Never,
                ShowPreview = model.ShowPreview,
                GroupCount = groups.Count,
                SummaryConfiguration = summaryConfiguration.ToArray(),
                Groups = groups.ToArray(),
                Filter = filterString,
                FormatConditions = formatConditions
            };
            return vc;
        }



        /// <summary>
        /// A null model is allowed; in that case the filter is always applied.
        /// </summary>
        public static void RestoreViewConfiguration(this ERPViewConfiguration vc, GridControl grid, ERPGridModelBase model)
        {
            var tableView = grid.View;

            // Existing totals are cleared first, so a null SummaryConfiguration leaves the grid
            // with no total summaries.
            grid.TotalSummary.Clear();
            if (vc.SummaryConfiguration != null)
            {
                foreach (var sc in vc.SummaryConfiguration)
                {
                    var summaryItem = grid.TotalSummary;
                    var item = new GridSummaryItem();
                    item.FieldName = sc.FieldName;
                    // A summary without its own Column is shown in, and in the group footer of,
                    // the column it summarises.
                    item.ShowInColumn = sc.Column ?? sc.FieldName;
                    item.ShowInGroupColumnFooter = sc.Column ?? sc.FieldName;
                    item.SummaryType = sc.Type.ToDXSummaryItemType();
                    item.DisplayFormat = sc.DisplayFormat;
                    summaryItem.Add(item);
                }
            }
            // Comparing against true means that both a null model and a flag that is not true lead
            // to the filter being restored.
            if(model?.DoNotSaveViewChanges != true)
            {
                grid.FilterString = vc.Filter;
            }
            vc.ApplyFormatConditions(tableView);
        }

        public static void ApplyFormatConditions(this ERPViewConfiguration vc, TableView view)
        {
            // A null or empty string clears every condition. A non-empty string also clears first,
            // so a parse error leaves the view with no conditions, or only those added before the
            // error.
            if (!string.IsNullOrEmpty(vc.FormatConditions))
            {
                view.FormatConditions.Clear();
                try
                {
                    var configurations = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FormatConditionBaseWrapper>>(vc.FormatConditions, ConditionalWrapper.SerialisationSettings);
                    if (configurations != null)
                    {
                        foreach (var configuration in configurations)
                        {
                            var conditionalFormat = configuration.ToDXType();
                            // Wrappers that cannot be turned into a DevExpress condition are
                            // skipped.
                            if (conditionalFormat != null)
                            {
                                view.FormatConditions.Add(conditionalFormat);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Common.Logging.WriteException(e);
                }
            }
            else
            {
                view.FormatConditions.Clear();
            }
        }

        /// <summary>
        /// Any DevExpress type other than these five is stored as None, and so it comes back as
        /// None on restore.
        /// </summary>
        public static ERPViewSummaryType ToCommonType(this DevExpress.Data.SummaryItemType st)
        {
            switch(st)
            {
                case DevExpress.Data.SummaryItemType.Average: return  ERPViewSummaryType.Average;
                case DevExpress.Data.SummaryItemType.Count: return ERPViewSummaryType.Count;
                case DevExpress.Data.SummaryItemType.Max: return ERPViewSummaryType.Max;
                case DevExpress.Data.SummaryItemType.Min: return ERPViewSummaryType.Min;
                case DevExpress.Data.SummaryItemType.Sum: return ERPViewSummaryType.Sum;
                default: return ERPViewSummaryType.None;
            }
        }

        /// <summary>
        /// Inverse of ToCommonType for the five shared types; None and any other value map to
        /// DevExpress None.
        /// </summary>
        static DevExpress.Data.SummaryItemType ToDXSummaryItemType(this ERPViewSummaryType summaryType)
        {
            switch(summaryType)
            {
                case ERPViewSummaryType.Average: return DevExpress.Data.SummaryItemType.Average;
                case ERPViewSummaryType.Count: return DevExpress.Data.SummaryItemType.Count;
                case ERPViewSummaryType.Max: return DevExpress.Data.SummaryItemType.Max;
                case ERPViewSummaryType.Min: return DevExpress.Data.SummaryItemType.Min;
                case ERPViewSummaryType.Sum: return DevExpress.Data.SummaryItemType.Sum;
                default: return DevExpress.Data.SummaryItemType.None;
            }
        }
    }
}
