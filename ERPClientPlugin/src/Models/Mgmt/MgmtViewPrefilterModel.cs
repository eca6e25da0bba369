/*
 * Edits one prefilter of a view and turns the edits back into a prefilter object for saving. The
 * constructor clones the stored prefilter, copies its editable fields into bindable properties
 * and, for a reference to a table rather than an interface, builds a nested
 * MgmtViewPrefiltersModel over the prefilter's filter view, so prefilters can nest. HasChanges
 * combines field comparisons against the clone, the nested list, the configuration model and a
 * flag raised by that model's property changes. GetFilter reads the same sources to set the change
 * state, configuration, filter view and nested prefilters of the result. Removal and selection are
 * handled by the owning list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    /// <summary>
    /// Also serves as the IConfigEditParent of the nested prefilters list it creates, passing
    /// itself as that list's config parent.
    /// </summary>
    internal class MgmtViewPrefilterModel : 
        MgmtConfigEditBase<IConfigEditParent>, IConfigEditParent
    {
        /// <summary>
        /// Owning list; RemoveFilter is forwarded to it.
        /// </summary>
        private MgmtViewPrefiltersModel m_parent;
        /// <summary>
        /// Working clone used as the baseline for HasChanges and as the template for every
        /// GetFilter result; only the constructor assigns it.
        /// </summary>
        private MgmtViewPrefilter m_prefilter;
        /// <summary>
        /// Raised by any PropertyChanged of the configuration model and never reset here, so one
        /// config edit keeps HasChanges true.
        /// </summary>
        private bool m_hasChanged;
        private ERPDataInfo m_tableDataInfo;

        public MgmtViewPrefilterModel(MgmtViewPrefiltersModel parent, IConfigEditParent configParent, 
            MgmtViewPrefilter prefilter, MgmtFieldWrapperBase column, bool isReadOnly) : base(configParent)
        {
            m_parent = parent;
            // Its data info is the parent's, so its columns change with the parent's.
            configParent.ColumnsChanged += (s, e) => ColumnsChanged?.Invoke(this, e);
            m_prefilter = prefilter.Clone(configParent.ElementCache.Addon.ERPConnection);
            IsReadOnly = isReadOnly;
            Column = column;

            Name = m_prefilter.Name;
            DisplayName = m_prefilter.DisplayName;
            AvailableExpression = m_prefilter.AvailableExpression;
            ExtendedConfiguration = m_prefilter.ExtendedConfiguration;

            // Only reference columns get a caption and icon; for interface references and
            // non-reference columns PrefilterModel stays null, so Filters is null too.
            if (column.Type == ERPDataType.Reference)
            {
                ReferenceDisplayName = column.ReferencedTableDisplayName;
                // The icon path depends only on whether a referenced interface id is set.
                ReferenceIconName = 
                    column.ReferencedInterfaceId.HasValue ? "Models/Mgmt/Interface" : "Models/Mgmt/Tabelle";

                if (!column.ReferencedInterfaceId.HasValue)
                {
                    PrefilterModel = new MgmtViewPrefiltersModel(parent, this, prefilter.FilterView, 
                        column.ReferencedTable, IsReadOnly);
                }
            }

            // Called last, once Column, the editable fields and PrefilterModel are in place.
            Init();
        }

        public event EventHandler ColumnsChanged;

        public MgmtFieldWrapperBase Column { get; }

        public string ReferenceDisplayName { get; }
        public string ReferenceIconName { get; }
        public bool IsReadOnly { get; }

        public ERPDataInfo TableDataInfo
        {
            get
            {
                // Built on first read from the referenced table and cached; nothing here rebuilds
                // it later.
                if (m_tableDataInfo == null)
                {
                    m_tableDataInfo = ERPDataInfo.CreateFromTable(Column.ReferencedTable, true, null, true);
                }
                return m_tableDataInfo;
            }
        }

        public string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public string DisplayName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string AvailableExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public string ExtendedConfiguration
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public MgmtViewPrefiltersModel PrefilterModel
        {
            get => GetValue<MgmtViewPrefiltersModel>();
            protected set => SetValue(value);
        }
        public CustomFunctionCollection CustomFunctions => Parent.ElementCache.Addon.CustomFunctions;
        public ObservableCollection<MgmtViewPrefilterModel> Filters => PrefilterModel?.Filters;

        public bool HasChanges
        {
            get
            {
                // An empty Name marks a prefilter not yet saved, which always counts as changed;
                // Name itself is not compared with the baseline.
                if (string.IsNullOrEmpty(Name))
                {
                    return true;
                }
                if (PrefilterModel?.HasChanges ?? false)
                {
                    return true;
                }
                if (ConfigModel?.HasChanges ?? false)
                {
                    return true;
                }
                if (DisplayName != m_prefilter.DisplayName)
                {
                    return true;
                }
                if (AvailableExpression != m_prefilter.AvailableExpression)
                {
                    return true;
                }
                if (ExtendedConfiguration != m_prefilter.ExtendedConfiguration)
                {
                    return true;
                }
                return m_hasChanged;
            }
        }

        /// <summary>
        /// Clipboard failures are logged and swallowed.
        /// </summary>
        [Command]
        public void CopyInternalName()
        {
            try
            {
                Clipboard.SetText(Name);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        public bool CanCopyInternalName() => !string.IsNullOrEmpty(Name);

        public ERPDataInfo GetDataInfo(bool allowFieldsInExpression)
        {
            return Parent.GetDataInfo(allowFieldsInExpression);
        }

        /// <summary>
        /// Seeds the configuration model from the stored configuration entries as a key-value
        /// dictionary, or null when there are none, and from the stored filter view; its
        /// PropertyChanged sets m_hasChanged.
        /// </summary>
        protected override ConfigModelBase GetConfigModel()
        {
            MgmtViewPrefilterConfigModel model = new MgmtViewPrefilterConfigModel()
            {
                Parent = this,
                Column = Column,
                ApplicationId = Column.Parent.ApplicationId,
                IsReadOnly = IsReadOnly,
            };
            model.InitFrom(m_prefilter.Configuration?.ToDictionary(a => a.Key, a => a.Value));
            model.SetView(m_prefilter.FilterView);
            model.PropertyChanged += Model_PropertyChanged;
            return model;
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            m_hasChanged = true;
        }

        /// <summary>
        /// Always reports success with no new configuration.
        /// </summary>
        public override bool CheckForNewFields(out ConfigModelBase newConfig)
        {
            newConfig = null;
            return true;
        }

        /// <summary>
        /// Existing prefilters without changes come back as an Unmodified clone without copying
        /// edits; with changes they become Changed. New ones keep New and always receive the edits.
        /// Example: a loaded prefilter whose DisplayName is edited gives HasChanges true, so State
        /// Changed and the new DisplayName.
        /// </summary>
        public MgmtViewPrefilter GetFilter()
        {
            var result = m_prefilter.Clone(Parent.ElementCache.Addon.ERPConnection);

            if (result.State != MgmtChangeState.New)
            {
                if (!HasChanges)
                {
                    result.State = MgmtChangeState.Unmodified;
                    return result;
                }
                result.State = MgmtChangeState.Changed;
            }

            result.DisplayName = DisplayName;
            result.AvailableExpression = AvailableExpression;
            result.ExtendedConfiguration = ExtendedConfiguration;

            if (ConfigModel != null)
            {
                // Saved as a configuration of its own, not of a table column.
                result.Configuration = ConfigModel?.SaveTo(false).Select(a => new MgmtViewPrefilterConfiguration()
                {
                    Key = a.Key,
                    Value = a.Value,
                    ConfigType = a.Type,
                }).ToArray() ?? Array.Empty<MgmtViewPrefilterConfiguration>();
                // Falls back to the clone's filter view when the configuration model returns none.
                result.FilterView = ConfigModel?.GetView() ?? result.FilterView;
            }

            if (PrefilterModel != null)
            {
                // A change in the nested list marks the filter view Changed unless it is already
                // New; the prefilter list is replaced even when nothing changed.
                if (PrefilterModel.HasChanges && result.FilterView.State != MgmtChangeState.New)
                {
                    result.FilterView.State = MgmtChangeState.Changed;
                }
                result.FilterView.Prefilters = PrefilterModel.GetFilters();
            }

            return result;
        }

        [Command]
        public void EditExtConfig()
        {
            // The editor starts with the current value, or empty text when it is null; only a true
            // dialog result stores the edited JSON, and cancel or a null result leaves it.
            JsonEditorWindow editor = new JsonEditorWindow();
            editor.Title = tr._("Extended-Konfiguration bearbeiten");
            editor.Value = ExtendedConfiguration ?? string.Empty;
            editor.Owner = HelperService.CurrentWindow;

            if (Parent.ParentWindow.HostDialog(editor) ?? false)
            {
                ExtendedConfiguration = editor.Value;
            }
        }

        [Command]
        public void RemoveFilter()
        {
            // The owning list records the deletion, moves the selection and refreshes its add
            // menu.
            m_parent.RemoveFilter(this);
        }
        public bool CanRemoveFilter() => true;
    }
}
