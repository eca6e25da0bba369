/*
 * View model of a filter panel that keeps a filter over a fixed set of ERP columns without a real
 * grid. DataControlClass stores the criteria and, whenever they change, derives the display text
 * and the enabled flag from them, using column display names. One command clears the criteria, and
 * the other opens a filter editor window seeded with the current criteria and columns. The
 * editor's result is written back only when the dialog is confirmed. The helper service factory,
 * if given, supplies the owner window and hosts the dialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Forms.Integration;
using DevExpress.Xpf.Docking;
using System.Collections.ObjectModel;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    public class FilterPanelModel : ViewModelBase
    {
        private ConnectionAddon m_addon;
        private Func<MelnoTec.SME.GUI.ISMEHelperService> m_helperService;

        internal FilterPanelModel(ConnectionAddon addon, Func<MelnoTec.SME.GUI.ISMEHelperService> helperService, IEnumerable<IColumnInfo> columns)
        {
            this.m_addon = addon;
            this.m_helperService = helperService;
            this.DataControl = new DataControlClass(columns);
            this.DataControl.IsCanEnableFilter = true;
            // The edit button shows only when a column list was passed, and this is decided once,
            // here.
            this.ShowEditFilterButton = this.DataControl.Columns != null;
            // Clearing is enabled only while criteria exist, as CanClearFilter checks.
            this.Commands.ClearFilter = new DelegateCommand(this.ClearFilter, this.CanClearFilter);
            this.Commands.ShowFilterEditor = new DelegateCommand(this.ShowFilterEditor, this.CanShowFilterEditor);
        }

        public DataControlClass DataControl { get; }

        public bool ShowEditFilterButton
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue<bool>(value); }
        }

        public bool IsEnabled
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue<bool>(value); }
        }

        private bool CanShowFilterEditor()
        {
            return true;
        }

        private void ShowFilterEditor()
        {
            // The title uses the grid's localized filter caption, so the window reads like the
            // standard grid filter dialog.
            string title = GridControlLocalizer.Active.GetLocalizedString(GridControlStringId.PopupFilterCaptionText);
            ERPGridFilterWindow filterWindow = new ERPGridFilterWindow(this.DataControl.FilterCriteria, this.DataControl.Columns, this.m_addon);
            // Owner stays null when no helper service factory was given.
            filterWindow.Owner = this.m_helperService?.Invoke().CurrentWindow;
            filterWindow.Title = title;
            try
            {
                filterWindow.Icon = ImageHelper.CreateImageFromCoreEmbeddedResource("DevExpress.Xpf.Grid.Core.Images.Ribbon_Medium.Filter_16x16.png");
            }
            catch
            {
                //Ignore - only an image error
            }
            // Lets this WPF window receive keyboard input when it runs modeless inside a Windows
            // Forms host.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(filterWindow);

            // The factory is invoked twice here. With a service, the service hosts the dialog;
            // otherwise it is shown as a plain modal window. A null or false result leaves the
            // criteria unchanged.
            bool? result = m_helperService?.Invoke() != null ? m_helperService.Invoke().HostDialog(filterWindow) : filterWindow.ShowDialog();
            if (result.GetValueOrDefault())
            {
                // Assigning through the property also updates ActiveFilterInfo and
                // IsFilterEnabled.
                this.DataControl.FilterCriteria = filterWindow.Filter;
            }
        }

        private bool CanClearFilter()
        {
            return this.DataControl.FilterCriteria != null;
        }

        private void ClearFilter()
        {
            // Null criteria make the setter clear ActiveFilterInfo and set IsFilterEnabled to
            // false.
            this.DataControl.FilterCriteria = null;
        }

        public class DataControlClass : ViewModelBase, IDisplayCriteriaGeneratorNamesSource
        {
            internal DataControlClass(IEnumerable<IColumnInfo> columns)
            {
                this.Columns = columns;
            }
            internal IEnumerable<IColumnInfo> Columns
            {
                get { return this.GetValue<IEnumerable<IColumnInfo>>(); }
                set { this.SetValue<IEnumerable<IColumnInfo>>(value); }
            }

            public CriteriaOperatorInfo ActiveFilterInfo
            {
                get { return this.GetValue<CriteriaOperatorInfo>(); }
                internal set { this.SetValue<CriteriaOperatorInfo>(value); }
            }

            public bool IsCanEnableFilter
            {
                get { return this.GetValue<bool>(); }
                set { this.SetValue<bool>(value); }
            }

            public bool IsFilterEnabled
            {
                get { return this.GetValue<bool>(); }
                set { this.SetValue<bool>(value); }
            }

            public CriteriaOperator FilterCriteria
            {
                get { return this.GetValue<CriteriaOperator>(); }
                set
                {
                    // SetValue reports false for an equal value, so reassigning the same criteria
                    // does not rebuild the display info.
                    if (this.SetValue<CriteriaOperator>(value))
                    {
                        if (!object.Equals(this.FilterCriteria, null))
                        {
                            // Field names in the criteria are mapped to column display names
                            // through this object's names-source implementation, and the result is
                            // then turned into localized text for the panel.
                            var criteria = DisplayCriteriaGenerator.Process(this, value);
                            this.ActiveFilterInfo = new CriteriaOperatorInfo(this.FilterCriteria, DevExpress.Xpf.Editors.Helpers.LocalaizableCriteriaToStringProcessor.Process(criteria));
                            this.IsFilterEnabled = true;
                        }
                        else
                        {
                            this.ActiveFilterInfo = null;
                            this.IsFilterEnabled = false;
                        }
                    }
                }
            }

            string IDisplayCriteriaGeneratorNamesSource.GetDisplayPropertyName(OperandProperty property)
            {
                // An unknown field, or a missing column list, falls back to the raw name: a field
                // X that is not in Columns is shown as X.
                return (this.Columns?.FirstOrDefault(a => a.FieldName == property.PropertyName)?.DisplayName) ?? property.PropertyName;
            }

            string IDisplayCriteriaGeneratorNamesSource.GetValueScreenText(OperandProperty property, object value)
            {
                // Values are shown with plain ToString, and a null value as empty text.
                return value?.ToString() ?? string.Empty;
            }

            public bool AllowMRUFilterList
            {
                get { return this.GetValue<bool>(); }
                set { this.SetValue<bool>(value); }
            }

            public ReadOnlyObservableCollection<CriteriaOperatorInfo> MRUFilters
            {
                get { return this.GetValue<ReadOnlyObservableCollection<CriteriaOperatorInfo>>(); }
                set { this.SetValue<ReadOnlyObservableCollection<CriteriaOperatorInfo>>(value); }
            }
        }

        /// <summary>
        /// Commands is created by its initializer before the constructor body runs, so the
        /// constructor can assign both commands to it.
        /// </summary>
        public CommandsClass Commands { get; } = new CommandsClass();
        public class CommandsClass : ViewModelBase
        {
            public CommandsClass() { }

            public DelegateCommand ClearFilter
            {
                get { return this.GetValue<DelegateCommand>(); }
                set { this.SetValue<DelegateCommand>(value); }
            }

            public DelegateCommand ShowFilterEditor
            {
                get { return this.GetValue<DelegateCommand>(); }
                set { this.SetValue<DelegateCommand>(value); }
            }
        }

    }
}
