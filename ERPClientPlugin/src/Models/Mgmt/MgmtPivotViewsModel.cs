/*
 * Holds the editable list of pivot views for a management edit screen. The constructor parses the
 * stored configuration JSON into a baseline, and the bound Views list is filled from Clone()
 * results of its views. A separate user configuration only feeds the add menu with entries that
 * copy its views. Adding, copying, editing and removing change only Views. HasChanges compares
 * Views with the baseline, and GetConfig merges the current views back into a clone of the
 * baseline.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Bars;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    class MgmtPivotViewsModel : ViewModelBase
    {
        /// <summary>
        /// Baseline parsed in the constructor and not reassigned afterwards; HasChanges compares
        /// against its Views and GetConfig clones it.
        /// </summary>
        private PivotConfiguration m_conf;
        /// <summary>
        /// Pivot part of the user configuration; null when it is absent, unparsable or has no pivot
        /// section, and then the add menu offers only a new view.
        /// </summary>
        private PivotConfiguration m_userConf;
        /// <summary>
        /// Set by Edit, because HasChanges otherwise compares only Id and Name at each position.
        /// </summary>
        private bool m_hasConfigChanges;

        private string m_initialConfiguration;

        public MgmtPivotViewsModel(MgmtEditViewModelBase parent, string configuration, string userConfiguration)
        {
            Parent = parent;
            m_initialConfiguration = configuration;
            if (!string.IsNullOrEmpty(configuration))
            {
                try
                {
                    m_conf = JsonConvert.DeserializeObject<PivotConfiguration>(configuration);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            // Falls back to an empty configuration when the JSON is empty, throws (the exception
            // is logged) or deserializes to null, so m_conf is non-null from here on.
            if (m_conf == null) m_conf = new PivotConfiguration();
            // Views is built from clones, so editing list entries leaves the baseline entries
            // untouched.
            Views = new ObservableCollection<PivotViewConfiguration>(m_conf.Views.Select(a => a.Clone()));
            AddViewItems = new ObservableBindingList<BarItem>();

            if (!string.IsNullOrEmpty(userConfiguration))
            {
                try
                {
                    m_userConf = JsonConvert.DeserializeObject<ViewUserConfiguration>(userConfiguration)?.Pivot;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            FillAddActions();
        }

        public MgmtEditViewModelBase Parent { get; set; }

        public void UserConfigurationChanged(string userConfiguration)
        {
            // Reset first, so an empty or unparsable update drops the copy entries of the previous
            // user configuration.
            m_userConf = null;

            if (!string.IsNullOrEmpty(userConfiguration))
            {
                try
                {
                    m_userConf = JsonConvert.DeserializeObject<ViewUserConfiguration>(userConfiguration)?.Pivot;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            FillAddActions();
        }

        private void FillAddActions()
        {
            // Cleared first because UserConfigurationChanged calls this again; each copy command's
            // lambda captures the conf of its own loop iteration.
            AddViewItems.Clear();
            AddViewItems.Add(new BarButtonItem() { Content = tr._("Neuer Pivot"), Command = new DelegateCommand(AddNew, true) });
            if (m_userConf?.Views?.Count > 0)
            {
                AddViewItems.Add(new BarItemSeparator());
                foreach (var conf in m_userConf.Views)
                {
                    AddViewItems.Add(new BarButtonItem() { Content = tr._("Ansicht {0} kopieren", conf.Name), Command = new DelegateCommand(() => AddViewCopy(conf)) });
                }
            }
        }

        public bool HasChanges
        {
            get
            {
                if (m_hasConfigChanges) return true;
                // Count plus per-position Id and Name checks catch adds, removes, order changes
                // and renames; other property edits rely on m_hasConfigChanges.
                if (Views.Count != m_conf.Views.Count) return true;
                for (int i = 0; i < Views.Count; i++)
                {
                    if (Views[i].Id != m_conf.Views[i].Id) return true;
                    if (Views[i].Name != m_conf.Views[i].Name) return true;
                }
                return false;
            }
        }

        public PivotConfiguration GetConfig()
        {
            // Cloning the baseline carries over its non-view settings, and only Views is replaced
            // by clones of the current list.
            var ret = m_conf.Clone();
            ret.Views = Views.Select(a => a.Clone()).ToList();
            return ret;
        }

        public ObservableCollection<PivotViewConfiguration> Views
        {
            get => GetValue<ObservableCollection<PivotViewConfiguration>>();
            set => SetValue(value);
        }

        public PivotViewConfiguration SelectedView
        {
            get => GetValue<PivotViewConfiguration>();
            set => SetValue(value);
        }

        public ObservableBindingList<BarItem> AddViewItems
        {
            get => GetValue<ObservableBindingList<BarItem>>();
            set => SetValue(value);
        }

        private void AddViewCopy(PivotViewConfiguration conf)
        {
            var copy = conf.Clone();
            var newName = copy.Name;
            int counter = 1;
            // The first clash yields "(2)", then "(3)", because counter is incremented before use; e.g.
            // "Sales" becomes "Sales (2)".
            while (Views.Any(a => a.Name == newName))
            {
                newName = copy.Name + $" ({counter += 1})";
            }
            copy.Name = newName;
            // The Id comes from the source view's name rather than the suffixed newName, with the
            // current Ids passed to ConvertName.
            copy.Id = DBNameHelper.ConvertName(conf.Name, Views.Select(a => a.Id).ToArray());
            Views.Add(copy);
            SelectedView = copy;
        }

        [Command]
        public void Remove()
        {
            // After removal the selection moves to the entry that slid into idx, else to the new
            // last entry, else to null; e.g. removing index 2 of 3 entries selects index 1.
            var idx = Views.IndexOf(SelectedView);
            Views.Remove(SelectedView);
            if (idx < Views.Count) SelectedView = Views[idx];
            else if (idx > 0) SelectedView = Views[idx - 1];
            else SelectedView = null;
        }

        public bool CanRemove()
        {
            return SelectedView != null;
        }

        [Command]
        public void Edit()
        {
            // The dialog model receives the selected entry itself; on acceptance its
            // ViewConfiguration replaces that entry at the same position.
            var model = new MgmtEditPivotViewModel(Parent.Addon, Parent.HelperService.ThreadDispatcher, SelectedView, Parent);
            var dlg = new PivotMgmtViewWindow();
            dlg.DataContext = model;
            if (Parent.HelperService.HostDialog(dlg) == true)
            {
                var idx = Views.IndexOf(SelectedView);
                Views[idx] = model.ViewConfiguration;
                // Needed because the replaced entry may keep its Id and Name, which is all
                // HasChanges compares per entry.
                m_hasConfigChanges = true;
            }
        }

        public bool CanEdit()
        {
            return SelectedView != null;
        }

        private void AddNew()
        {
            var conf = new PivotViewConfiguration();
            var newName = tr._("Neuer Pivot");
            int counter = 1;
            // Same numbering as in AddViewCopy: the translated base name, then that name with "
            // (2)", " (3)" and so on.
            while (Views.Any(a => a.Name == newName))
            {
                newName = tr._("Neuer Pivot") + $" ({counter += 1})";
            }
            conf.Name = newName;
            var model = new MgmtEditPivotViewModel(Parent.Addon, Parent.HelperService.ThreadDispatcher, conf, Parent);
            var dlg = new PivotMgmtViewWindow();
            dlg.DataContext = model;
            if (Parent.HelperService.HostDialog(dlg) == true)
            {
                // The Id is computed only after the dialog is accepted and from the possibly
                // renamed name, against the Ids already listed; a cancelled dialog adds nothing.
                model.ViewConfiguration.Id = DBNameHelper.ConvertName(model.ViewConfiguration.Name, Views.Select(a => a.Id).ToArray());
                Views.Add(model.ViewConfiguration);
                SelectedView = model.ViewConfiguration;
            }
        }
    }
}
