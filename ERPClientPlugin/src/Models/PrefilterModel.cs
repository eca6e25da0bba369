/*
 * PrefilterModel builds a tree of prefilter view models from an ERPViewPrefilter. Each node takes
 * its selected entity id from the override filter action if one is given, otherwise from the
 * default action. It then creates child nodes for the nested prefilters of its view, matched by
 * name. When a ValueId changes, the node sends a dictionary of string values up through
 * ChildValueChanged. Each parent prefixes the keys with its own name and a dot and adds its other
 * children's current values, so the root receives dotted paths such as "A.B". ApplyFilterAction
 * walks the same tree, and the lookup data source is built lazily from the ERP connection and
 * cached until the view reference changes.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ModuleInjection.Native;
using DevExpress.Xpf.Core.DataSources;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class PrefilterModel : ViewModelBase, IPrefilterModelParent
    {
        private ERPViewPrefilter m_prefilter;
        private ERPViewPrefilterAction m_action;
        /// <summary>
        /// Cached result of DataSourceHelpers.GetDataSource; null until DataSource is first read,
        /// and reset by ApplyFilterAction when ViewRef changes.
        /// </summary>
        private ListSourceDataSourceBase m_dataSource;

        /// <summary>
        /// action is the default prefilter action and filterAction an optional override. The
        /// override, when present, supplies FilteredViewActions and the initial id. SetValue with
        /// nameof(ValueId) stores the value without running the ValueId setter, so nothing is
        /// reported to the parent during construction.
        /// </summary>
        public PrefilterModel(IPrefilterModelParent parent, ERPViewPrefilter prefilter, ERPViewPrefilterAction action, ERPViewPrefilterAction filterAction)
        {
            Parent = parent;
            m_prefilter = prefilter;
            m_action = action;
            if (filterAction != null)
            {
                FilteredViewActions = filterAction.FilterActions;
                SetValue(filterAction.Entity?.Id, nameof(ValueId));
            }
            else
            {
                SetValue(action?.Entity?.Id, nameof(ValueId));
            }

            // Each child gets this node as its parent and the same-named entry from both the
            // default and the override actions, or null when either side has no match.
            if (prefilter.ViewInfo.Prefilters?.Length > 0)
                Prefilters = prefilter.ViewInfo.Prefilters.Select(a => new PrefilterModel(this, a,
                    m_action?.FilterActions.PrefilterActions.FirstOrDefault(m => m.Name == a.Name),
                    filterAction?.FilterActions.PrefilterActions.FirstOrDefault(m => m.Name == a.Name))).ToArray();

            GridModel = new PrefilterGridModel(this);
            Width = ViewPrefilterWidth.Normal;
            Visible = true;
            // The configured width is used only if the string parses as a ViewPrefilterWidth;
            // otherwise Width stays Normal.
            if (prefilter.Config.ContainsKey("PrefilterWidth") && Enum.TryParse(prefilter.Config["PrefilterWidth"], out ViewPrefilterWidth width))
            {
                Width = width;
            }

            // The clear button sets ValueId to null, which runs the normal change propagation. It
            // is enabled only while a value is set.
            if (m_prefilter.Config.GetBoolValue("PrefilterOptional", true) ||
                m_prefilter.Config.GetBoolValue("PrefilterAllowNull", false))
            {
                ToolbarActions = new ObservableCollection<ActionToolbarItemModel> {
                    new ActionToolbarItemModel
                    {
                        Name = tr._("Leeren"),
                        Command = new DelegateCommand(() => { ValueId = null; }, () => ValueId != null),
                        IconName = "remove"
                    }
                };
            }

            // Visible is false only when both PrefilterOptional and PrefilterAllowNull are true;
            // with the defaults used here (true, false) the prefilter is shown.
            Visible = !m_prefilter.Config.GetBoolValue("PrefilterOptional", true) ||
                      !m_prefilter.Config.GetBoolValue("PrefilterAllowNull", false);
        }

        public IPrefilterModelParent Parent { get; }

        public ISMEHelperService HelperService => Parent?.HelperService;

        public ConnectionAddon Addon => Parent.Addon;

        public Dispatcher Dispatcher => Parent.Dispatcher;
        public String Name => m_prefilter.Name;

        public bool Optional => m_prefilter.Config.GetBoolValue("PrefilterOptional", true);

        public bool AllowNull => m_prefilter.Config.GetBoolValue("PrefilterAllowNull", true);

        public String DisplayName => m_prefilter.DisplayName;

        public PrefilterModel[] Prefilters { get; }

        public int? VisiblePrefilters => Prefilters?.Count(a => a.Visible);

        public ERPViewInfo ViewInfo => m_prefilter.ViewInfo;
        public ERPViewActions ViewActions => m_action?.FilterActions;

        public ERPViewActions FilteredViewActions { get; set; }

        public PrefilterGridModel GridModel { get; }

        public ViewPrefilterWidth Width { get; }
        
        public bool Visible { get; }

        public ObservableCollection<ActionToolbarItemModel> ToolbarActions
        {
            get => GetValue<ObservableCollection<ActionToolbarItemModel>>();
            set => SetValue(value);
        }

        /// <summary>
        /// True when there are no children, or when every child either has a value or is optional.
        /// </summary>
        public bool CanChange => Prefilters?.All(a => a.ValueId != null || a.Optional) ?? true;

        public int? ValueId
        {
            get => GetValue<int?>();
            set
            {
                // SetValue returns false for an unchanged value, so repeated assignments send
                // nothing upward.
                if (SetValue(value))
                {
                    var values = new Dictionary<string, string>();
                    // Clearing a node also reports its descendants under "Name." keys. For
                    // example, clearing "Order" whose child "Pos" holds 5 sends
                    // {"Order.Pos":"5","Order":null}.
                    if (Prefilters != null && value == null)
                        GetFilterValues(Prefilters, Name + ".", values);
                    values[Name] = value != null ? value.ToString() : null;
                    Parent.ChildValueChanged(this, values);
                }
            }
        }

        public ControlTemplate PopupContentTemplate => LookUpEditTemplate.Resources["GridView"] as ControlTemplate;

        /// <summary>
        /// The override actions' view reference wins over the default actions' one.
        /// </summary>
        private Int32 ViewRef => FilteredViewActions?.ViewRef ?? ViewActions.ViewRef;

        public Object DataSource
        {
            get
            {
                if (ViewActions == null)
                    return null;

                // Built at most once per node until ApplyFilterAction clears the cache; returns
                // null while there are no default actions.
                m_dataSource ??= DataSourceHelpers.GetDataSource(Parent.Addon.ERPConnection
                    .GetViewQuerable(ViewInfo, ViewRef, null, true));
                return m_dataSource.Data;
            }
        }

        public void ApplyFilterAction(ERPViewPrefilterAction filterAction)
        {
            // Captured before FilteredViewActions is replaced so that the deferred step can detect
            // a switch of view. Children are updated first, depth first.
            var dataSourceViewRef = ViewRef;
            if (Prefilters != null)
            {
                foreach (var prefilter in Prefilters)
                {
                    prefilter.ApplyFilterAction(filterAction?.FilterActions.PrefilterActions.FirstOrDefault(a => a.Name == prefilter.Name));
                }
            }

            FilteredViewActions = filterAction?.FilterActions;

            // Runs later on the dispatcher thread. The id is stored through SetValue with the
            // property name, bypassing the setter, so applying a filter action does not report
            // values to the parent.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (dataSourceViewRef != ViewRef)
                {
                    m_dataSource = null;
                    RaisePropertiesChanged(nameof(DataSource), nameof(ViewActions));
                }

                if (SetValue(filterAction != null ? filterAction.Entity?.Id : m_action?.Entity?.Id, nameof(ValueId)))
                    RaisePropertyChanged(nameof(ValueId));
            }));

        }

        /// <summary>
        /// Writes a key for each filter, null when it has no value, and recurses with a growing
        /// prefix. For example, prefix "A." with filter "B" that has child "C" yields keys "A.B"
        /// and "A.B.C".
        /// </summary>
        public static void GetFilterValues(IEnumerable<PrefilterModel> filters, string prefix, Dictionary<string, string> values)
        {
            foreach (var filter in filters)
            {
                if (filter.ValueId.HasValue)
                    values[prefix + filter.Name] = filter.ValueId.ToString();
                else
                    values[prefix + filter.Name] = null;

                if (filter.Prefilters != null)
                    GetFilterValues(filter.Prefilters, prefix + filter.Name + ".", values);
            }
        }

        public void ChildValueChanged(PrefilterModel child, Dictionary<string, string> values)
        {
            // Builds a new dictionary with keys prefixed by this node's name, leaving the child's
            // dictionary untouched. For example, child "B" of "A" sending {"B":"3"} becomes
            // {"A.B":"3"}.
            values = values.ToDictionary(a => Name + "." + a.Key, a => a.Value);
            // Siblings of the reporting child are added with their current values. The child
            // itself is excluded so its reported entries are not overwritten.
            GetFilterValues(Prefilters.Where(a => a != child), Name + ".", values);

            Parent?.ChildValueChanged(this, values);
        }
    }
}
