/*
 * Base model for menu items that show a live entry count from an ERP view, optionally narrowed by
 * a filter. The constructor looks up the stored application and view names and builds a filter
 * panel for that view's columns. It applies the stored filter text and records the original values
 * for change detection. UpdateIndicator swaps the EntryCountManager request whenever the view or
 * filter changes. Count updates arrive through a property change event and are posted to the
 * helper service's dispatcher when one is available. ModifiyConfig writes the current selection
 * back to an indicator config.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes.Menu;
using DevExpress.Data.Filtering;
using System;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
	abstract class MenuIndicatorBaseModel : MenuItemBaseModel
	{
		/// <summary>
		/// The original names and filter string are compared by HasChanges.
		/// </summary>
		private string m_origAppName;
		private string m_origViewName;
		private string m_origFilter;

        public MenuIndicatorBaseModel(MgmtCache cache, Func<ISMEHelperService> helperService, IIndicatorConfig config) 
			: base(cache)
		{
			m_getHelperService = helperService;
			if(!String.IsNullOrEmpty(config.IndicatorAppName) && !String.IsNullOrEmpty(config.IndicatorViewName))
			{
				// A lookup is attempted only when both names are set. An unknown app or view
				// leaves all indicator properties null.
				var res = MenuItemFactory.FindView(cache, config.IndicatorAppName, config.IndicatorViewName);
				if(res != null) {
					IndicatorApplication = res.Item1;
					// SetValue is used instead of the setters. This skips the view group
					// resolution and the count request in IndicatorView's setter; the count is
					// requested once below, after the filter is applied.
					SetValue(res.Item2, nameof(IndicatorViewGroup));
					SetValue(res.Item3, nameof(IndicatorView));
					if(IndicatorView == null) {
                        FilterModel = null;
                    }
                    else
					{
						// Columns are cloned against the ERP connection, so the filter panel works
						// on its own column instances.
						ColumnInfoMgmtWrapper[] columns = IndicatorView.Columns.Select((c, idx) => new ColumnInfoMgmtWrapper(cache.Addon, IndicatorView.ViewConfig, c.Clone(cache.Addon.ERPConnection), idx)).ToArray();
						FilterModel = new FilterPanelModel(cache.Addon, m_getHelperService, columns);
						FilterModel.IsEnabled = true;
						if(!String.IsNullOrEmpty(config.IndicatorFilter)) {
                            // A filter that fails to parse is logged and the panel stays
                            // unfiltered.
                            try {
                                FilterModel.DataControl.FilterCriteria = CriteriaOperator.Parse(config.IndicatorFilter);
                            }
                            catch (Exception ex) {
                                Common.Logging.WriteException(ex);
                            }
                        }
                        FilterModel.DataControl.PropertyChanged += FilterDataControlPropertyChanged;
                        UpdateIndicator();
                    }
                }
			}
			m_origAppName = IndicatorApplication?.Name;
			m_origViewName = IndicatorView?.Name;
			// The filter is taken back from the parsed criteria, not the raw config text.
			// HasChanges then compares criteria strings in the same format.
			m_origFilter = FilterModel?.DataControl.FilterCriteria?.ToString();
		}

		private void FilterDataControlPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a change of FilterCriteria starts a new count request.
			if(e.PropertyName == "FilterCriteria") {
                UpdateIndicator();
            }
        }

		/// <summary>
		/// The current count request, or null when no view is selected.
		/// </summary>
		public EntryCountManager.EntryCount Indicator { get; private set; }

        public override bool ShowIndicator
        {
            get
            {
                return GetValue<bool>(nameof(ShowIndicator));
            }
            set
            {
                SetValue(value, nameof(ShowIndicator));
            }
        }

        public override int IndicatorValue
		{
			get
			{
				return GetValue<int>(nameof(IndicatorValue));
			}
			set
			{
				SetValue(value, nameof(IndicatorValue));
			}
		}
		
		public MgmtApplication IndicatorApplication
		{
			get
			{
				return GetValue<MgmtApplication>(nameof(IndicatorApplication));
			}
			set
			{
				SetValue(value, nameof(IndicatorApplication));
			}
		}

		public MgmtView IndicatorView
		{
			get
			{
				return GetValue<MgmtView>(nameof(IndicatorView));
			}
			set
			{
				// A new count is requested only when SetValue reports a change.
				if (SetValue(value, nameof(IndicatorView))) {
					UpdateIndicator();
				}
			}
		}
        private void UpdateIndicator()
        {
            if(Indicator != null) {
				// The handler is removed before disposing, so a late notification from the old
				// request no longer updates this item.
				System.ComponentModel.PropertyChangedEventManager.RemoveHandler(Indicator, IndicatorPropertyChanged, string.Empty);
				Indicator.Dispose();
				Indicator = null;
                ShowIndicator = false;
            }
            if(IndicatorView != null) {
				// A null filter string is passed when there is no filter panel or no criteria.
				Indicator = ElementCache.Addon.EntryCountManager.RequestEntryCount(IndicatorView.Id, FilterModel?.DataControl.FilterCriteria?.ToString(), null);
				System.ComponentModel.PropertyChangedEventManager.AddHandler(Indicator, IndicatorPropertyChanged, string.Empty);
                ShowIndicator = Indicator.Value != 0;
                IndicatorValue = Indicator.Value;
            }
			// Runs even when no view is set, so parent sums also see the cleared value.
			UpdateParentIndicator();
        }

		private System.Func<ISMEHelperService> m_getHelperService;

		private void IndicatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Without a helper service the update runs on the thread that raised the event.
			var helperService = m_getHelperService();
			if(helperService != null) {
                helperService.ThreadDispatcher.BeginInvoke(new System.Action(() =>
				{
					IndicatorPropertyChangedInternal();
				}));
			} else {
                IndicatorPropertyChangedInternal();
            }
        }

		private void IndicatorPropertyChangedInternal()
		{
			// A queued update can run after the request was replaced or cleared; it is ignored
			// then.
			if(Indicator == null) {
				return;
			}
			ShowIndicator = Indicator.Value != 0;
			IndicatorValue = Indicator.Value;
			UpdateParentIndicator();
		}

        /// <summary>
        /// Hook for subclasses to pass count changes upward; it does nothing here.
        /// </summary>
        protected virtual void UpdateParentIndicator()
        {

        }

		public MgmtViewGroup IndicatorViewGroup
		{
			get
			{
				return GetValue<MgmtViewGroup>(nameof(IndicatorViewGroup));
			}
			set
			{
				// The selected object is resolved to its application and, if it is a view, to that
				// view. Selecting a plain group leaves no view and no filter panel.
				if(SetValue(value, nameof(IndicatorViewGroup))) {
					var resolved = MenuItemFactory.ResolveViewGroup(ElementCache, value);
					IndicatorApplication = resolved?.Item1;
					// Set without the setter's count, as in the constructor; the count is requested once
					// below, after the filter model for the new view is built.
					bool viewChanged = SetValue(resolved?.Item3, nameof(IndicatorView));
					// The old filter panel is detached so its later changes no longer trigger
					// count requests.
					if(FilterModel != null) {
                        FilterModel.DataControl.PropertyChanged -= FilterDataControlPropertyChanged;
                    }
                    if(IndicatorView == null) {
						FilterModel = null;
					}
					else {
						ColumnInfoMgmtWrapper[] columns = IndicatorView.Columns.Select((c,idx) => new ColumnInfoMgmtWrapper(ElementCache.Addon, IndicatorView.ViewConfig, c.Clone(ElementCache.Addon.ERPConnection),idx)).ToArray();
						FilterModel = new FilterPanelModel(ElementCache.Addon, m_getHelperService, columns);
						FilterModel.DataControl.PropertyChanged += FilterDataControlPropertyChanged;
						FilterModel.IsEnabled = true;
					}
					// A view always gets a fresh request, because its filter panel was just
					// rebuilt with no filter.
					if(viewChanged || IndicatorView != null) {
						UpdateIndicator();
					}
				}
			}
		}
		public FilterPanelModel FilterModel
		{
			get
			{
				return GetValue<FilterPanelModel>(nameof(FilterModel));
			}
			set
			{
				SetValue(value, nameof(FilterModel));
			}
		}

        protected void ModifiyConfig(IIndicatorConfig config)
        {
            // All three fields are written only when both application and view are set; otherwise
            // all three are cleared.
            if(IndicatorView != null && IndicatorApplication != null)
			{
				config.IndicatorAppName = IndicatorApplication.Name;
				config.IndicatorViewName = IndicatorView.Name;
				config.IndicatorFilter = FilterModel?.DataControl.FilterCriteria?.ToString();
			}
			else
			{
				config.IndicatorAppName = null;
				config.IndicatorViewName = null;
				config.IndicatorFilter = null;
			}
		}


		public override bool HasChanges
		{
			get
			{
				if(IndicatorApplication?.Name != m_origAppName) {
					return true;
				}
				if(IndicatorView?.Name != m_origViewName) {
					return true;
				}
				if(FilterModel?.DataControl.FilterCriteria?.ToString() != m_origFilter) {
					return true;
				}
				return false;
			}
		}
	}
}
