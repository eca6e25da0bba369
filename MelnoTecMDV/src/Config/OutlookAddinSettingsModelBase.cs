using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DevExpress.Mvvm;
using MelnoTec.SME.GUI;
using TorroNix.Models;

namespace TorroNix.Config
{
    /// <summary>
    /// Edits the Office and Outlook add-in actions (each saving into a DMS folder) and the add-in
    /// values; change tracking compares the actions as stored with the state saved last.
    /// </summary>
    abstract class OutlookAddinSettingsModelBase : ViewModelBase
    {
        protected readonly List<ModelValue> m_ModelValues = new List<ModelValue>();
        private readonly Func<ISMEHelperService> m_HelperService;
        /// <summary>
        /// Office and Outlook action text as it was at the last SaveState. HasChanges compares
        /// against it.
        /// </summary>
        private string m_SavedState;

        protected OutlookAddinSettingsModelBase(Func<ISMEHelperService> helperService)
        {
            m_HelperService = helperService;
            Links = new ObservableCollection<IDMSActionLinkModel>();
            // Every action gets the dialogs' helper service, however it came into the list.
            Links.CollectionChanged += (s, e) =>
            {
                // Only Add notifications set the helper service.
                if (e.Action == NotifyCollectionChangedAction.Add)
                    foreach (IDMSActionLinkModel link in e.NewItems)
                        link.HelperService = m_HelperService;
            };
            // All three commands stay disabled while IsEditable is false, and remove also needs a
            // selected action.
            AddOfficeActionCommand = new DelegateCommand(() => AddLink(new DMSOfficeActionLinkModel()), () => IsEditable);
            AddOutlookActionCommand = new DelegateCommand(() => AddLink(new DMSOutlookActionLinkModel()), () => IsEditable);
            RemoveActionCommand = new DelegateCommand(() => Links.Remove(SelectedLink), () => IsEditable && SelectedLink != null);
        }

        public ObservableCollection<IDMSActionLinkModel> Links { get; }

        public IDMSActionLinkModel SelectedLink
        {
            get => GetProperty(() => SelectedLink);
            set => SetProperty(() => SelectedLink, value);
        }

        public bool IsEditable
        {
            get => GetProperty(() => IsEditable);
            set => SetProperty(() => IsEditable, value);
        }

        public ModelValue<bool> SaveAsMsg { get; protected set; }

        public DelegateCommand AddOfficeActionCommand { get; }
        public DelegateCommand AddOutlookActionCommand { get; }
        public DelegateCommand RemoveActionCommand { get; }

        public abstract void UpdateActions(string outlookActionsConfigString, string officeActionsConfigString);

        public abstract OfficeConfiguration GetActionsConfigString(bool checkData);

        /// <summary>The connection new actions save into; null lets each action choose its own.</summary>
        protected abstract SystemConnection Connection { get; }

        public virtual bool ConfigureServerSettings => false;

        /// <summary>
        /// Changed if any model value changed or the actions' text differs from the saved text.
        /// </summary>
        public virtual bool HasChanges => m_ModelValues.Any(a => a.HasChanged) || m_SavedState != GetState();

        internal virtual void SaveState()
        {
            m_SavedState = GetState();
        }

        /// <summary>
        /// Call after loading the actions, so the loaded list counts as unchanged.
        /// </summary>
        protected void SelectFirstAndSaveState()
        {
            SelectedLink = Links.FirstOrDefault();
            SaveState();
        }

        public void RollBackModelValues() => m_ModelValues.ForEach(a => a.Revert());

        public void ApplyModelValues() => m_ModelValues.ForEach(a => a.Apply());

        public void RevertModelValuesToDefault() => m_ModelValues.ForEach(a => a.RevertToDefault());

        public bool CanRevertModelValuesToDefault => m_ModelValues.Any(a => a.CanRevertToDefault);

        private void AddLink(IDMSActionLinkModel link)
        {
            // The connection is set before the link enters Links, so the link is complete when the
            // list reports it.
            link.Connection = Connection;
            Links.Add(link);
            SelectedLink = link;
        }

        private string GetState()
        {
            // The text is built with checkData false because it only serves to compare states.
            var config = GetActionsConfigString(false);
            // Example: Office "A" and Outlook "B" give the state "A\nB".
            return config.Office + "\n" + config.Outlook;
        }
    }
}
