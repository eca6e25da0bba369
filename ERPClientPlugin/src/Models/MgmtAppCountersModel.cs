/*
 * Keeps the editable list of counters that belong to one application inside the parent edit model,
 * and tracks pending changes until they are saved. The constructor keeps only the counters whose
 * ApplicationId equals the parent's Id, wraps each one, and records their name order as the
 * baseline. The add, edit and delete commands open dialogs through the parent's HelperService and
 * change only this local list. A deleted counter that existed before is marked and parked, so
 * GetCounters still hands it back for saving. HasChanges compares the pending deletions, each
 * item's own changes and the current order against that baseline. UpdateCounters merges outside
 * data only when nothing is pending and then resets the baseline, while RefreshCounterValues
 * pushes values into matching items at any time.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class MgmtAppCountersModel : ViewModelBase
    {
        /// <summary>
        /// Parent edit model; its Id filters which counters belong here, and its ElementCache and
        /// HelperService are used by the dialogs.
        /// </summary>
        private EditMgmtAppModel m_parent;
        /// <summary>
        /// Visible counters in display order; this order feeds getOrderString.
        /// </summary>
        private ObservableBindingList<MgmtAppCounterModel> m_collection;
        /// <summary>
        /// Removed counters that existed before this session; GetCounters appends them so the save
        /// can delete them. Counters in state MGMT_ADDED are dropped without landing here.
        /// </summary>
        private List<MgmtAppCounterModel> m_toDelete;
        /// <summary>
        /// Baseline order string; HasChanges compares the current getOrderString result against it.
        /// </summary>
        private string m_order;

        public MgmtAppCountersModel(EditMgmtAppModel parent, IEnumerable<MgmtCounter> initial)
        {
            m_parent = parent;
            m_toDelete = new List<MgmtAppCounterModel>();
            // init with existing counters
            m_collection = new ObservableBindingList<MgmtAppCounterModel>();
            // The null check comes before Equals so counters without an application are skipped
            // instead of throwing; counters of other applications are ignored.
            foreach (var counter in initial.Where(c => c.ApplicationId != null && c.ApplicationId.Equals(m_parent.Id)))
                AddToCollection(counter);
            // Recording the order after loading makes a freshly built model report no order
            // change.
            m_order = getOrderString();

            // commands
            AddAppCounter = new DelegateCommand(DoAddAppCounter, CanAddAppCounter);
            EditAppCounter = new DelegateCommand(DoEditAppCounter, CanEditAppCounter);
            DeleteAppCounter = new DelegateCommand(DoDeleteAppCounter, CanDeleteAppCounter);
        }

        public EditMgmtAppModel Parent
        {
            get { return m_parent; }
        }

        public MgmtAppCounterModel SelectedAppCounter
        {
            get { return GetValue<MgmtAppCounterModel>(); }
            set { SetValue(value); }
        }

        public DelegateCommand AddAppCounter
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand EditAppCounter
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand DeleteAppCounter
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// Reports true on any pending deletion, any item with its own changes, or a reordering.
        /// For example, moving counters from A;B to B;A changes the order string, so this is true
        /// even though no property changed.
        /// </summary>
        public bool HasChanges
        {
            get 
            { 
                // if count changes
                if (m_toDelete?.Count > 0)
                    return true;
                // if any property changes
                if (m_collection?.Any(a => a.HasChanges) == true)
                    return true;
                // if order changes
                if (!string.Equals(m_order, getOrderString()))
                    return true;
                return false;
            }
        }

        /// <returns>String containing UniqueName of every Counter in current order, use to check for change</returns>
        private string getOrderString()
        {
            if (m_collection == null || !m_collection.Any())
                return string.Empty;
            // For counters named A and B this gives "A;B"; an empty list gives an empty string.
            return string.Join(";", m_collection.Select(a => a.UniqueName));
        }

        public ObservableBindingList<MgmtAppCounterModel> Collection
        {
            get { return m_collection; }                                
        }

        /// <summary>
        /// Returns this application's current counters followed by the counters pending deletion,
        /// so one array carries both updates and removals.
        /// </summary>
        public MgmtCounter[] GetCounters()
        {
            var res = m_collection
                .Select(a => a.GetCurrentCounter()) // select curr. Counters
                .Where(co => Parent.Id == co.ApplicationId).ToList(); // filter by application

            res.AddRange(m_toDelete.Select(a => a.GetCurrentCounter())); // add toDelete back in

            return res.ToArray();
        }

        /// <summary>
        /// Skips the merge while local edits are pending, so an outside refresh cannot overwrite
        /// them.
        /// </summary>
        public void UpdateCounters(IEnumerable<MgmtCounter> updateSource)
        {
            // in case there are changes dont update
            if (HasChanges)
                return;

            // Update all, remove not existing anymore
            foreach (var ac in m_collection.ToArray())
            {
                // Each item refreshes itself from the source; an item whose current counter comes
                // back null afterwards is removed. The loop runs over a ToArray copy because
                // removing from the list being enumerated would throw.
                ac.UpdateCounter(updateSource);
                if (ac.GetCurrentCounter() == null)
                    m_collection.Remove(ac);
            }

            // Add new ones
            foreach (var c in updateSource)
            {
                // Adds source counters of this application whose name is not yet listed. The order
                // baseline is reset afterwards, so the merged list counts as unchanged.
                if (!m_collection.Any(a => a.UniqueName.Equals(c.Name))
                    && c.ApplicationId != null
                    && c.ApplicationId.Equals(m_parent.Id)
                    )
                    AddToCollection(c);
            }

            // Only new order
            m_order = string.Join(";", m_collection.Select(a => a.UniqueName));
        }

        /// <summary>
        /// refreshed values only - FORWARD ONLY, since next value is used
        /// </summary>
        /// <param name="updateSource"></param>
        /// <param name="nextValueOnly">when true, only next value of changed counter</param>
        public void RefreshCounterValues(IEnumerable<MgmtCounter> updateSource, bool nextValueOnly = false)
        {
            // just take changed ones
            foreach (var ac in m_collection.Where(a => updateSource.Any(c =>
                !string.IsNullOrWhiteSpace(a.UniqueName)
                && !string.IsNullOrWhiteSpace(c.Name)
                && a.UniqueName.Equals(c.Name)
                )))
            {
                // Only items whose non-blank UniqueName matches a non-blank source Name are
                // touched. With nextValueOnly, the snapshot taken before the update restores
                // DisplayName, Mask and StartValue afterwards, so only the remaining fields, such
                // as the next value, take the incoming data.
                if (nextValueOnly) {
                    var currCounter = ac.GetCurrentCounter(); // save current before update to identify next in update set
                    ac.UpdateCounter(updateSource);
                    // set for next serial
                    ac.DisplayName = currCounter.DisplayName;
                    ac.Mask = currCounter.Mask;
                    ac.StartValue = currCounter.StartValue;
                }
                else
                {
                    ac.UpdateCounter(updateSource);
                }
            }
        }

        /// <summary>
        /// Opens the create dialog for a new counter of the parent application, not read-only; only
        /// a confirmed result (true) adds the counter and selects it.
        /// </summary>
        private void DoAddAppCounter()
        {
            // Get model 
            var model = new MgmtEditCounterModel(Parent.Id, Parent.ElementCache, false);
            // display in window
            var window = new CreateCounter();
            window.DataContext = model;
            // if confirmed
            if (Parent.HelperService.HostDialog(window)==true)
            {
                // convert model back to counter object
                var newAppModel = new MgmtAppCounterModel(this, model.GetCounter());
                AddToCollection(newAppModel);
                SelectedAppCounter = newAppModel;
            }
        }
        private bool CanAddAppCounter()
        {
            return true; // Add always possible
        }

        /// <summary>
        /// The dialog opens read-only for read-only counters; on confirm only DisplayName, Mask,
        /// StartValue and NextValue are copied back into the selected item.
        /// </summary>
        private void DoEditAppCounter()
        {
            if (SelectedAppCounter == null)
                return;

            // Get model 
            var model = new MgmtEditCounterModel(SelectedAppCounter.GetCurrentCounter(), Parent.ElementCache, SelectedAppCounter.IsReadOnly);
            // display in window
            var window = new CreateCounter();
            window.DataContext = model;
            // if confirmed
            if (Parent.HelperService.HostDialog(window)==true)
            {
                // convert model back to counter object
                var updateCounter = model.GetCounter();
                SelectedAppCounter.DisplayName = updateCounter.DisplayName;
                SelectedAppCounter.Mask = updateCounter.Mask;
                SelectedAppCounter.StartValue = updateCounter.StartValue;
                SelectedAppCounter.NextValue = updateCounter.NextValue;
            }
        }

        private bool CanEditAppCounter()
        {
            // Global counters cannot be edited.
            return (SelectedAppCounter != null && !SelectedAppCounter.IsGlobal);
        }

        /// <summary>
        /// Asks for confirmation, with No as the default answer. Removal is only local until save;
        /// any exception is logged and shown to the user.
        /// </summary>
        private void DoDeleteAppCounter()
        {
            if (Parent.HelperService.ShowMessage(
                tr._("Counter '{0}' wirklich entfernen? Die Änderung wird erst beim Speichern übernommen.", SelectedAppCounter.DisplayName),
                tr._("Sicher?"), DevExpress.Mvvm.MessageButton.YesNo, 
                DevExpress.Mvvm.MessageIcon.Question, DevExpress.Mvvm.MessageResult.No) == DevExpress.Mvvm.MessageResult.Yes)
            {
                try
                {
                    RemoveFromCollection(SelectedAppCounter);
                }
                catch (System.Exception e)
                {
                    Logging.WriteException(e);
                    Parent.HelperService.ShowMessage(
                        tr._("Leider konnte die gewünschte Änderung nicht vorgenommen werden:\n\n{0}\n\nVersuchen sie den Bearbeitungsvorgang erneut oder wenden sie sich an den Systemadministrator", e.Message),
                        tr._("Änderung nicht möglich"),DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error);
                }
            }
        }
        private bool CanDeleteAppCounter()
        {
            // Deletion is also blocked for read-only counters.
            return (SelectedAppCounter != null && !SelectedAppCounter.IsGlobal && !SelectedAppCounter.IsReadOnly);
        }

        #region Helper
        /// <summary>
        /// Creates the list if it is missing; a null model is ignored.
        /// </summary>
        private void AddToCollection(MgmtAppCounterModel model)
        {
            if (m_collection == null)
                m_collection = new ObservableBindingList<MgmtAppCounterModel>();
            if (model == null)
                return;
            m_collection.Add(model);
        }

        private void AddToCollection(MgmtCounter counter)
        {
            AddToCollection(new MgmtAppCounterModel(this, counter));
        }

        /// <summary>
        /// Does nothing if the model is not listed or is already pending deletion. Counters other
        /// than newly added ones are marked and parked, and every removed model leaves the visible
        /// list.
        /// </summary>
        private void RemoveFromCollection(MgmtAppCounterModel model)
        {
            if (model == null || m_collection == null || !m_collection.Any() || !m_collection.Contains(model))
                return;
            
            if (m_toDelete.Contains(model))
                return;
            if (m_toDelete == null)
                m_toDelete = new List<MgmtAppCounterModel>();
            if (model.State != MgmtChangeState.MGMT_ADDED)
            {
                model.MarkForDeletion();
                m_toDelete.Add(model);
            }
            m_collection.Remove(model);
        }

        /// <summary>
        /// Finds the first item whose UniqueName equals the counter's Name; if there is no match,
        /// nothing changes.
        /// </summary>
        private void RemoveFromCollection(MgmtCounter counter) 
        {
            if (counter == null)
                return;
            var model = m_collection.Where(a => a.UniqueName == counter.Name).FirstOrDefault();
            if (model == null)
                return;

            RemoveFromCollection(model);
        }
        
        #endregion Helper
    }
}
