/*
 * Static helpers for the menu editor. They create sub-item and group models from menu config and
 * look up applications, view groups and views in the ERP connection's application tree. They also
 * find dataset columns and build indicator filter strings. The lookups walk applications, then
 * view groups, then views, and return the first match, or null when nothing matches.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes.Menu;
using System;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
	static class MenuItemFactory
	{
		public static SubMenuItemBaseModel CreateSubItem(MainMenuItemWithSubItemsBaseModel parent, MgmtCache cache, MelnoTec.ERP.Connection.IMenuItem subItem)
		{
			// Only item UIs that implement IIndicatorConfig and are either a report or an
			// open-view item produce a model. Any other type, or an exception (which is logged),
			// ends in an InvalidOperationException, so null is never returned.
			try
			{
				IMenuItemGui subItemGui = subItem.GetGui();
				if (subItemGui is IIndicatorConfig) {
					if(subItemGui is IERPMenuReport) {
                        return new SubMenuReportItemModel(cache, parent.HelperService, subItemGui as IERPMenuReport);
                    }else if(subItemGui is IERPMenuOpenView)
                    {
                        return new SubMenuOpenViewItemModel(cache, parent.HelperService, subItemGui as IERPMenuOpenView);
                    }
                }
			}
			catch(Exception ex)
			{
				Common.Logging.WriteException(ex);
			}
			throw new InvalidOperationException(Helper.GetLocalizedText("LOC_MessageText_InvalidMenuItem"));
		}

		public static GroupMenuItemModel CreateGroupItem(MainMenuItemWithSubItemsBaseModel parent, MgmtCache cache, IMenuGroup groupConfig)
		{
			if(groupConfig != null) {
				return new GroupMenuItemModel(cache, groupConfig, parent.HelperService);
			}
			return null;
		}

		public static Tuple<MgmtApplication, MgmtViewGroup, MgmtView> ResolveViewGroup(MgmtCache cache, MgmtViewGroup viewGroup)
		{
			foreach (MgmtApplication mgmtApplication in cache.Addon.ERPConnection.Applications)
			{
				foreach(MgmtViewGroup g in mgmtApplication.ViewGroups)
				{
					// A matching group returns no view. Otherwise each view of the group is
					// compared with the argument, and the second tuple item is the argument
					// itself.
					if(g == viewGroup) { 
                        return Tuple.Create(mgmtApplication, viewGroup, (MgmtView)null);
                    }

                    foreach (MgmtView mgmtView in g.Views)
					{
						if(mgmtView == viewGroup) { 
                            return Tuple.Create(mgmtApplication, viewGroup, mgmtView);
                        }
					}
				}
			}
			return null;
		}

		public static Tuple<MgmtApplication, MgmtViewGroup, MgmtView> FindView(MgmtCache cache, string appName, string viewName)
		{
			foreach (MgmtApplication mgmtApplication in cache.Addon.ERPConnection.Applications)
			{
				// Application and view names are matched with case-sensitive string comparison.
				// The first view with that name in any group of a matching application wins.
				if(mgmtApplication.Name != appName) {
                    continue;
                }

                foreach (MgmtViewGroup mgmtViewGroup in mgmtApplication.ViewGroups)
				{
					foreach (MgmtView mgmtView in mgmtViewGroup.Views)
					{
						if(mgmtView.Name == viewName) {
                            return Tuple.Create(mgmtApplication, mgmtViewGroup, mgmtView);
                        }
                    }
				}
			}
			return null;
		}

		public static MgmtViewColumn FindColumn(MgmtCache cache, MgmtView view, string columnname)
		{
			if(view != null)
			{
				IERPConnection erpConnection = cache.Addon.ERPConnection;
				IDataset dataset = view.ViewConfig.Datasets.FirstOrDefault((d) => d.IsPrimaryDataset);
				if(dataset != null)
				{
					// Field names are matched case-insensitively, and only the primary dataset's
					// fields are searched.
					IDatasetField primaryDatasetField = dataset.Fields.FirstOrDefault((f) => f.Name.Equals(columnname, StringComparison.OrdinalIgnoreCase));
					if(primaryDatasetField != null) {
						MgmtViewColumn wrappedColumn = new MgmtViewColumn(erpConnection, primaryDatasetField);
						// The column is a new wrapper with a fixed width of 130.
						wrappedColumn.Width = 130;
						return wrappedColumn;
                    }
                }
			}
			return null;
		}

		public static MgmtView ResolveIndicatorTargetView(MgmtCache cache, MgmtView view)
		{
			// Any null along view, config, datasets, cache, addon or connection leads to a null
			// result.
			IDataset dataset = view?.ViewConfig?.Datasets?.FirstOrDefault(d => d.IsPrimaryDataset);
			IConnection connection = cache?.Addon?.ERPConnection;
			if(connection != null && dataset != null) {
				MgmtApplication app = connection.Applications.FirstOrDefault((a) => a.Name.Equals(dataset.App, StringComparison.OrdinalIgnoreCase));
				if(app != null) {
					// Returns the first view in the dataset's application whose primary dataset
					// has the same application and dataset name. It may be the input view itself.
					MgmtView targetView = app.ViewGroups.SelectMany(g => g.Views).FirstOrDefault((v) => v.ViewConfig.Datasets.Any((d) => d.IsPrimaryDataset && d.App.Equals(dataset.App) && d.Name.Equals(dataset.Name)));
                    if(targetView != null) {
                        return targetView;
                    }
                }
            }
            return null;
        }

		public static String CreateIndicatorFilter(IMenuIndicator ind, MgmtView view)
		{
            IConditionConfigParsed condConfigParsed = ind.ConfigParsedCondition;
            String filter = ind.IndicatorFilter;
            // With no condition column, or a column that cannot be found, the stored filter is
            // returned unchanged.
            if (!String.IsNullOrEmpty(condConfigParsed?.Columns))
            {
                MgmtViewColumn viewcol = MenuItemFactory.FindColumn(Helper.MelveVo?.MgmtCacheNotSecure, view, condConfigParsed.Columns);
                if (viewcol != null)
                {
                    // For example, a binding of Status and a filter of 0 give [Status]<>0.
                    filter = string.Format("[{0}]<>{1}",viewcol.GetGuiValueBinding(), filter);
                }
            }
			return filter;
		}
    }
}
