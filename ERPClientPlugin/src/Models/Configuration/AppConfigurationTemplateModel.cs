/*
 * Edits a tree of application configuration parameters held in an ApplicationParameterContainer
 * and turns it back into a template string. Parse loads a template, resets the tree to the
 * container's root group and records an unchecked snapshot; HasChanges compares later output with
 * that snapshot. Add and remove commands act on SelectedItem and respect IsReadOnly. Adding opens
 * a dialog through the ISMEHelperService, turns the chosen type into a props object, and inserts a
 * new group or parameter under the group that fits the current selection. Validation failures from
 * the container select the offending item before the exception propagates.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Configuration;
using MelnoTec.ERP.Configuration;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Ribbon;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    class AppConfigurationTemplateModel : ViewModelBase
    {
        ConnectionAddon m_addon;
        /// <summary>
        /// Template string taken right after Parse, without validation. HasChanges compares against
        /// it.
        /// </summary>
        string m_InitialTemplateString;

        public event EventHandler ExpandAll;
        ApplicationParameterContainer m_Container;
        ObservableCollection<ApplicationConfigItem> m_Items = new ObservableCollection<ApplicationConfigItem>();

        
        /// <summary>
        /// The item tree stays empty until Parse fills it from a template.
        /// </summary>
        internal AppConfigurationTemplateModel(ConnectionAddon addon)
        {
            m_addon = addon;
            m_Container = new ApplicationParameterContainer();
            AddCommand = new DelegateCommand(AddItem, CanAddItem);
            RemoveCommand = new DelegateCommand(RemoveItem, CanRemoveItem);
        }

        /// <summary>
        /// A read-only editor never reports changes. Otherwise the current unchecked template
        /// string is compared with the snapshot, so any difference in output counts as a change.
        /// </summary>
        internal bool HasChanges
        {
            get
            {
                if (IsReadOnly)
                    return false;
                
                return string.Compare(m_InitialTemplateString, GetTemplateString(false)) != 0;
            }
        }
        internal string GetTemplateString()
        {
            return GetTemplateString(true);
        }
        /// <summary>
        /// With doCheck set, CheckData runs first. On a CheckContainerException the failing item
        /// becomes SelectedItem so the view shows it, and the exception is rethrown with its
        /// original stack.
        /// </summary>
        private string GetTemplateString(bool doCheck)
        {
            if(doCheck)
            { 
                try
                {
                    m_Container.CheckData();
                }
                catch (CheckContainerException e)
                {
                    SelectedItem = e.Item;
                    throw;
                }
            }
            return m_Container.GetTemplateString(doCheck);
        }
        /// <summary>
        /// Init gets !IsReadOnly as its first argument, so how editable the container is follows
        /// the current IsReadOnly value; set IsReadOnly before calling Parse. The snapshot is taken
        /// unchecked, so it is recorded without running CheckData.
        /// </summary>
        internal void Parse(string configurationTemplate)
        {
            m_Container.Init(!IsReadOnly, configurationTemplate, string.Empty, false, null);
            m_Items.Clear();
            m_Items.Add(m_Container.RootGroup);
            m_InitialTemplateString = GetTemplateString(false);
            // SubItems now holds only the root group, so this selects the root.
            if (SubItems.Count > 0)
                SelectedItem = SubItems[0];

            // Lets the view expand the freshly loaded tree.
            ExpandAll?.Invoke(this, null);
        }


        internal bool IsRootGroup(ApplicationConfigItem item)
        {
            return item == m_Container.RootGroup;
        }

        /// <summary>
        /// False for null input, for the root group, for an item without a parent, and when the
        /// parent already has an item with itemToCheck's display name.
        /// </summary>
        internal bool CanBeSibling(ApplicationConfigItem item, ApplicationConfigItem itemToCheck)
        {
            if (item == null || itemToCheck == null)
                return false;

            if (IsRootGroup(item))
                return false;

            var parent = item.Parent;

            if (parent == null)
                return false;

            if (parent.CheckDisplayNameExists(itemToCheck))
                return false;

            return true;
        }

        /// <summary>
        /// Only a group can take children, and itemToCheck's display name must not already exist in
        /// that group.
        /// </summary>
        internal bool CanBeChild(ApplicationConfigItem item, ApplicationConfigItem itemToCheck)
        {
            var parent = item as ApplicationConfigParameterGroup;

            if (parent == null)
                return false;

            if (parent.CheckDisplayNameExists(itemToCheck))
                return false;

            return true;
        }

        /// <summary>
        /// Builds a separate container from the checked template plus oldConfiguration and returns
        /// its config string. The editor's own container is left untouched. If the template fails
        /// validation the exception escapes and SelectedItem points at the failing item.
        /// </summary>
        internal string CheckConfiguration(string oldConfiguration)
        {
            var container = new ApplicationParameterContainer();
            container.Init(!IsReadOnly, GetTemplateString(true), oldConfiguration, false, null);
            return container.GetConfigString();
        }

        #region Properties

        internal ConnectionAddon Addon => m_addon;

        public ObservableCollection<ApplicationConfigItem> SubItems => m_Items;

        public ApplicationConfigItem SelectedItem
        {
            get => GetValue<ApplicationConfigItem>();
            set
            {
                // The helper service is passed to every newly selected non-null item.
                SetValue(value);

                if (value != null)
                {
                    SelectedItem.HelperService = HelperService;
                }
            }
        }

        public DelegateCommand RemoveCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }
        public DelegateCommand AddCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }

        #endregion

        #region Command Implementations
        public bool IsReadOnly { get => GetValue<bool>(); set => SetValue(value); }
        public bool AllowEditProtection => true;

        bool CanRemoveItem()
        {
            // The root group can never be removed, and nothing can be removed while read-only.
            return SelectedItem != null && !IsRootGroup(SelectedItem) && IsReadOnly == false;
        }

        void RemoveItem()
        {
            var sel = SelectedItem;
            sel?.RemoveFromParent();
        }

        bool CanAddItem()
        {
            return IsReadOnly == false;
        }

        void AddItem()
        {
            AddItem(GetNewItemProps());
        }

        ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        /// <summary>
        /// Rejects empty names and names with a dot, then trims and rejects blanks and duplicates.
        /// Example: "a.b" fails on the dot; " Port " becomes "Port" and fails if the group already
        /// shows "Port".
        /// </summary>
        internal bool CheckNewParameterName(ApplicationConfigParameterGroup group, string valueToCheck)
        {
            if (string.IsNullOrEmpty(valueToCheck))
                return false;
            if (valueToCheck.Contains("."))
                return false;
            return CheckCurrentDisplayNames(group, valueToCheck);
        }
        static bool CheckCurrentDisplayNames(ApplicationConfigParameterGroup group, string valueToCheck)
        {
            valueToCheck = valueToCheck.Trim();
            if (valueToCheck.Length == 0)
                return false;
            return !group.GetCurrentDisplayNames().Contains(valueToCheck);
        }

        /// <summary>
        /// Prefers the selected group, then the parent of a selected parameter, and otherwise the
        /// root group. With nothing selected, new items go under the root.
        /// </summary>
        ApplicationConfigParameterGroup GetGroupToAdd()
        {
            var group = SelectedItem as ApplicationConfigParameterGroup;
            if (group == null)
            {
                var param = SelectedItem as ApplicationConfigParameter;
                if (param != null)
                    group = param.Parent;
            }

            if (group == null)
                group = m_Container.RootGroup;
            return group;
        }

        /// <summary>
        /// Does nothing unless the dialog step succeeded. A SubItem becomes a new parameter group;
        /// every other type becomes a parameter carrying the chosen settings object. The new item
        /// is appended to the target group and then selected.
        /// </summary>
        private void AddItem(ConfigItemProps props)
        {
            if(props.Success)
            { 
                ApplicationConfigItem itemToAdd;

                if (props.ItemType == ERPConfigurationItemType.SubItem)
                {
                    itemToAdd = new ApplicationConfigParameterGroup(false)
                    {
                        Name = props.Name,
                        DisplayName = props.DisplayName,
                        ProtectionEnabled = props.ProtectionEnabled,
                    };
                }
                else
                {
                    var existingParam = new ApplicationConfigParameter()
                    {
                        Name = props.Name,
                        DisplayName = props.DisplayName,
                        ItemType = props.ItemType,
                        ProtectionEnabled = props.ProtectionEnabled,
                        Parameters = props.Parameters

                    };
                    // Initializes the new parameter from its own default value before it joins the
                    // tree.
                    existingParam.CheckAndUpdateFromConfigValue(existingParam.GetDefaultValue(), true);
                    itemToAdd = existingParam;
                }

                props.Group.SubItems.Add(itemToAdd);
                SelectedItem = itemToAdd;
            }
        }
        /// <summary>
        /// Shows CreateNewParameter with an empty display name and String preselected. Only a
        /// confirmed dialog fills in the display name and type. Each known type gets its own
        /// settings object; Date, Time and DateTime share ERPDateTimeParameters. An unlisted type
        /// or a cancelled dialog leaves Success false, so AddItem adds nothing.
        /// </summary>
        private ConfigItemProps GetNewItemProps()
        {
            var retVal = new ConfigItemProps { Group = GetGroupToAdd() };

            if (retVal.Group != null)
            {
                var dlg = new CreateNewParameter(this, retVal.Group)
                {
                    DisplayName = String.Empty,
                    ParameterType = ERPConfigurationItemType.String
                };

                IParentWindow iParentWindow = HelperService;
                if (iParentWindow.HostDialog(dlg) == true)
                {
                    retVal.DisplayName = dlg.DisplayName;
                    retVal.ItemType = dlg.ParameterType;
                    switch (retVal.ItemType)
                    {
                        case ERPConfigurationItemType.SubItem:
                            retVal.Parameters = null; retVal.Success = true; break;
                        case ERPConfigurationItemType.String:
                            retVal.Parameters = new ERPStringParameters(); retVal.Success = true; break;
                        case ERPConfigurationItemType.Bool:
                            retVal.Parameters = new ERPBoolParameters(); retVal.Success = true; break;
                        case ERPConfigurationItemType.Int:
                            retVal.Parameters = new ERPIntParameters(); retVal.Success = true; break;
                        case ERPConfigurationItemType.Double:
                            retVal.Parameters = new ERPDoubleParameters(); retVal.Success = true; break;
                        case ERPConfigurationItemType.Date:
                        case ERPConfigurationItemType.Time:
                        case ERPConfigurationItemType.DateTime:
                            retVal.Parameters = new ERPDateTimeParameters(); retVal.Success = true; break;
                        case ERPConfigurationItemType.MailProfile:
                            retVal.Parameters = new ERPMailProfileParameters(); retVal.Success = true; break;
                        default: retVal.Success = false; break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Carries the dialog result from GetNewItemProps to AddItem.
        /// </summary>
        private sealed class ConfigItemProps
        {
            public ApplicationConfigParameterGroup Group { get; set; }
            public ERPConfigurationItemType ItemType { get; internal set; }
            public bool Success { get; internal set; }
            public string Name { get; internal set; }
            public string DisplayName { get; internal set; }
            public bool ProtectionEnabled { get; internal set; }
            public ERPParameters Parameters { get; internal set; }
        }
        #endregion

    }
}
