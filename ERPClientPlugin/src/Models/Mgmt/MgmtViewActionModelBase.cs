/*
 * Abstract base view model that edits one MgmtViewAction in a dialog, where a null action means a
 * new one is being created. The constructor stores the action and parent, optionally builds a
 * filter panel, and then UpdateData copies the action's fields into bindable properties. GetAction
 * writes those properties back onto a clone or a new action and sets its change state from
 * HasChanges. StartEdit snapshots the current values so PerformCancel can restore them before
 * closing the host window with false; PerformSave only closes it with true. ActionParameter is
 * stored as filter criteria text, as serialized file-selection parameters, or as a plain value,
 * depending on the action type.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Views.Mgmt;
using MelnoTec.ERP;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using MelnoTec.SME.SharedTypes;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Windows;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    /// <summary>
    /// Model base for all Actions
    /// </summary>
    /// <remarks>
    /// <see cref="GetAction"/> is used to get a new or updated <see cref="MgmtViewAction"/>
    /// If this property is null, all data should be created as empty entries for a new action.
    /// Otherwise all values should be read from this action to initialize values.
    /// If not stated differently, you may store only the changed and edited values in the action to persist your changes
    /// </remarks>
    internal abstract class MgmtViewActionModelBase : ViewModelBase, IViewDialogActionModel
    {
        public abstract string Type { get; }

        /// <summary>
        /// Snapshot taken by StartEdit. While it is still null, PerformCancel passes null to
        /// UpdateData, which applies only the new-action defaults and leaves the other properties
        /// as they are.
        /// </summary>
        private MgmtViewAction m_backup = null;

        /// <summary>
        /// Fallback name set through SetActionName; Name uses it only when Action is null or its
        /// ActionName is null.
        /// </summary>
        private string m_actionName = null;

        public abstract ERPActionType ActionType { get; }

        /// <summary>
        /// Action and Parent are assigned first because ShowFilterEditor reads Action and
        /// UpdateData reaches Parent.Parent. The filter model is created before UpdateData so the
        /// ActionParameter setter can route the stored text into it. UpdateData is virtual and runs
        /// from this base constructor, so a derived override runs before the derived constructor
        /// body.
        /// </summary>
        protected MgmtViewActionModelBase(MgmtViewActionsModelBase parent, MgmtViewAction action)
        {
            Action = action;
            Parent = parent;

            // True only for an existing action of the ShowFilterEditor type, so for a new action
            // SelectFilterModel stays null.
            if (ShowFilterEditor)
            {
                SelectFilterModel = new FilterPanelModel(Parent.Parent.ElementCache.Addon, () => Parent.Parent.HelperService, Parent?.Parent?.GridColumns);

                SelectFilterModel.IsEnabled = true;

                // Any change inside the filter control is re-raised as a change of
                // SelectFilterModel, so bindings that depend on it refresh.
                SelectFilterModel.DataControl.PropertyChanged += (s, e) => RaisePropertyChanged(nameof(SelectFilterModel));
            }


            UpdateData(action);
            this.ChangeIconCommand = new DelegateCommand(PerformChangeIcon);
            this.CancelCommand = new DelegateCommand(PerformCancel);
            this.SaveCommand = new DelegateCommand(PerformSave, CanSave);
            this.CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);

            // These flags are set after UpdateData, so they overwrite anything it set; derived
            // constructors run later and can turn them off again.
            ShowDialogSelection = true;
            ShowContextMenuConfig = true;
            ShowDefaultActionConfig = true;
            ShowToolbarConfig = true;
        }

        /// <summary>
        /// Den SelectFilterModel ermitteln und an die Daten der Action binden/updaten
        /// </summary>
        public FilterPanelModel SelectFilterModel { get; }

        /// <summary>
        /// Retrieves the datainfo wrapping the schema of the <see cref="Table"/>-wrapper
        /// </summary>
        public ERPDataInfo TableDataInfo => Parent.Parent.TableDataInfo;

        /// <summary>
        /// Retrieves the datainfo wrapping the schema of the main <see cref="DataTable"/>.
        /// </summary>
        public ERPDataInfo DataInfo => Parent.Parent.DataInfo;

        public MgmtViewActionsModelBase Parent { get; private set; }

        public DelegateCommand CopyInternalNameCommand { get; private set; }

        #region Helper

        /// <summary>
        /// Resolved again on each access and may be null, which PerformSave and PerformCancel check
        /// for.
        /// </summary>
        protected ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        /// <summary>
        /// Holds the MgmtViewAction this model was created for
        /// </summary>
        protected MgmtViewAction Action { get; }

        public virtual string ExportType => Action.ExportType;

        /// <summary>
        /// The stored action's ActionName takes precedence; the value from SetActionName is used
        /// only when that name is null.
        /// </summary>
        public string Name => Action?.ActionName ?? m_actionName;

        public void SetActionName(string name)
        {
            m_actionName = name;
        }

        /// <summary>
        /// Used by the derived typed models to configure the names in a specialized way
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MgmtViewActionModelBase SetDisplayName(string name)
        {
            DisplayName = name;

            return this;
        }

        public virtual bool CanEdit => true;

        /// <summary>
        /// Gets whether there are changes made to this model.
        /// </summary>
        /// <remarks>
        /// This function does a non-deterministic comparison of the current <see cref="MgmtViewAction"/> and the values
        /// that are being returned by this view model.
        /// </remarks>
        public virtual bool HasChanges
        {
            get
            {
                // A missing action, or one still in the Added state, always counts as changed, so
                // it is saved as new.
                if (Action == null || Action.State == MgmtChangeState.Added)
                    return true;

                if (DisplayName != Action.DisplayName)
                    return true;
                if (ParentName != Action.GroupName)
                    return true;
                // The raw stored value is read here so that an overridden IconName getter does not
                // affect the comparison. GetAction reads it the same way.
                if (GetValue<string>(nameof(IconName)) != Action.IconName)
                    return true;
                if (Condition != Action.Condition)
                    return true;
                if (ExtendedConfiguration != Action.ExtendedConfiguration)
                    return true;
                if (DialogAction?.Name != Action.DialogAction)
                    return true;
                if (ContextMenuDisplayName != Action.ContextMenuDisplayName)
                    return true;
                if (ShowInToolbar != Action.ShowInToolbar)
                    return true;
                if (AvailableExpression != Action.AvailableExpression)
                    return true;
                if (ShowInContextMenu != Action.ShowInContextMenu)
                    return true;
                if (IsDefault != Action.IsDefault)
                    return true;
                if (Dialog.Dialog?.Id != Action.DialogId)
                    return true;
                // This goes through the computed ActionParameter getter, so in filter mode the
                // criteria's ToString is compared with the stored text, and in file-selection mode
                // freshly serialized parameters are compared.
                if (ActionParameter != Action.ActionParameter)
                    return true;
                if (UseWholeView != Action.UseWholeView)
                    return true;

                return false;
            }
        }

		/// <summary>
		/// Method to update all data from the passed <paramref name="action"/>
		/// </summary>
		/// <param name="action">Can be null, which indicates an empty model</param>
		protected virtual void UpdateData(MgmtViewAction action)
        {
            // Only the dialog selection and three flags are set for a new action. All other
            // properties keep their current values.
            if (action == null)
            {/* create/new */
                Dialog = new DialogSelectionHelper(true, true);
                ShowInToolbar = true;
                ShowInContextMenu = true;
                UseWholeView = false;
            }
            else
            {/* edit or copy */
                // This flag is only ever set to true here. It has to be set before ActionParameter
                // is assigned below, so the setter parses the parameter as file-selection JSON.
                if (action.ActionType == ERPActionType.SelectFileAndCreate)
                    m_UseSelectFileAndCreateParameters = true;
                DisplayName = action.DisplayName;
                // Writing through SetValue bypasses the virtual IconName setter.
                this.SetValue(action.IconName, nameof(IconName));
                Condition = action.Condition;
                ExtendedConfiguration = action.ExtendedConfiguration;
                ContextMenuDisplayName = action.ContextMenuDisplayName;
                ShowInToolbar = action.ShowInToolbar;
                // SetValue bypasses the UseWholeView setter, whose side effect would replace the
                // Condition loaded just above with "ResultSize > 0".
                this.SetValue(action.UseWholeView, nameof(UseWholeView));
                ShowInContextMenu = action.ShowInContextMenu;
                AvailableExpression = action.AvailableExpression;
                IsDefault = action.IsDefault;
                ActionParameter = action.ActionParameter;
                ParentName = action.GroupName;
                MgmtDialog dialog = null;
                // If there is no id, or the element cache has no dialog for it, the code falls
                // back to an empty selection helper.
                if (action.DialogId.HasValue)
                    dialog = Parent.Parent.ElementCache.GetDialogs(new[] { action.DialogId.Value }).FirstOrDefault();

                if (dialog != null)
                {
                    Dialog = new DialogSelectionHelper(dialog);
                }
                else
                {
                    Dialog = new DialogSelectionHelper(true, true);
                }
                // The first dialog action whose Name matches is selected. If DialogActions is null
                // or nothing matches, DialogAction becomes null.
                this.SetValue(DialogActions?.FirstOrDefault(a => a.Name == action.DialogAction), nameof(DialogAction));
            }
        }

        public virtual MgmtTableWrapperBase Table => Parent.Table;

        #region CopyInternalName-Command
        private bool CanCopyInternalName()
        {
            // The command is enabled only while a name from the action or from SetActionName
            // exists.
            return !string.IsNullOrEmpty(Name);
        }

        private void DoCopyInternalName()
        {
            // Clipboard access can throw. The failure is only logged, and the command has no other
            // effect.
            try
            {
                System.Windows.Clipboard.SetText(Name);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        #endregion

        #region Binding properties
        [Required(AllowEmptyStrings = false, ErrorMessage = "Der Name darf nicht leer sein.")]
        public string DisplayName
        {
            get { return GetValue<string>(nameof(DisplayName)); }
            set { SetValue(value, nameof(DisplayName)); }
        }

        public virtual string IconName
        {
            get { return GetValue<string>(nameof(IconName)); }
            set { SetValue(value, nameof(IconName)); }
        }

        public string ParentName
        {
            get { return GetValue<string>(nameof(ParentName)); }
            set { SetValue(value, nameof(ParentName)); }
        }

		private bool m_UseSelectFileAndCreateParameters = false;
		private SelectFileAndCreateParameters m_SelectFileAndCreateParameters = null;

		public virtual string ActionParameter
        {
            get
            {
                // Filter mode takes precedence over file-selection mode. It returns the criteria's
                // text form, or null when no filter is set.
                if (this.ShowFilterEditor && this.SelectFilterModel != null)
                {
                    var value = SelectFilterModel.DataControl.FilterCriteria;
                    return value?.ToString();
                }
                // The JSON is rebuilt on each read from the current ShowDialog,
                // AllowMultiSelection and extension fields. If the setter never produced a
                // parameters object, an empty one is created first.
                if (m_UseSelectFileAndCreateParameters)
                {
					if (m_SelectFileAndCreateParameters == null)
						m_SelectFileAndCreateParameters = new SelectFileAndCreateParameters();
					m_SelectFileAndCreateParameters.ShowDialog = ShowDialog;
					m_SelectFileAndCreateParameters.AllowMultiSelection = AllowMultiSelection;
					// Invalid extension text yields an empty array here. For example, "pdf;.txt"
					// is serialized as no extensions at all, because "pdf" lacks its leading dot.
					m_SelectFileAndCreateParameters.AllowedFileExtensions = GetAllowedFileExtensionsFromModelValue();
					return JsonConvert.SerializeObject(m_SelectFileAndCreateParameters);
				}
				return GetValue<string>(nameof(ActionParameter));
            }
            set
            {
                if (this.ShowFilterEditor && this.SelectFilterModel != null)
                {
                    try
                    {
                        // Empty text clears the filter. Unparseable text is logged and also clears
                        // the filter rather than keeping the previous criteria.
                        SelectFilterModel.DataControl.FilterCriteria = string.IsNullOrEmpty(value) ? null : CriteriaOperator.Parse(value);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        SelectFilterModel.DataControl.FilterCriteria = null;
                    }

                }
                else if (m_UseSelectFileAndCreateParameters)
                {
					try
					{
						// If deserialization yields null, the null-conditional checks below fall
						// back to false and an empty extension string. If it throws, the failure
						// is logged and the three fields keep their previous values.
						m_SelectFileAndCreateParameters = JsonConvert.DeserializeObject<SelectFileAndCreateParameters>(value);
						ShowDialog = m_SelectFileAndCreateParameters?.ShowDialog == true;
						AllowMultiSelection = m_SelectFileAndCreateParameters?.AllowMultiSelection == true;
						// The array is joined back into the semicolon-separated form that the edit
						// field shows.
						AllowedFileExtensions = AllowedFileExtensionsToModelValue(m_SelectFileAndCreateParameters?.AllowedFileExtensions);
					}
					catch (Exception ex)
					{
						MelnoTec.Common.Logging.WriteException(ex);
					}
				}

				else
                    this.SetValue(value, nameof(ActionParameter));
            }
        }

        public DelegateCommand ChangeIconCommand
        {
            get { return GetValue<DelegateCommand>(nameof(ChangeIconCommand)); }
            protected set { SetValue(value, nameof(ChangeIconCommand)); }
        }

        public DelegateCommand SaveCommand
        {
            get { return GetValue<DelegateCommand>(nameof(SaveCommand)); }
            set { SetValue(value, nameof(SaveCommand)); }
        }
        public DelegateCommand CancelCommand
        {
            get { return GetValue<DelegateCommand>(nameof(CancelCommand)); }
            set { SetValue(value, nameof(CancelCommand)); }
        }

        public virtual bool ShowDialogSelection
        {
            get { return GetValue<bool>(nameof(ShowDialogSelection)); }
            set { SetValue(value, nameof(ShowDialogSelection)); }
        }

        public virtual bool ShowContextMenuConfig
        {
            get { return GetValue<bool>(nameof(ShowContextMenuConfig)); }
            set { SetValue(value, nameof(ShowContextMenuConfig)); }
        }

        public virtual bool ShowToolbarConfig
        {
            get { return GetValue<bool>(nameof(ShowToolbarConfig)); }
            set { SetValue(value, nameof(ShowToolbarConfig)); }
        }

        public virtual bool ShowDefaultActionConfig
        {
            get { return GetValue<bool>(nameof(ShowDefaultActionConfig)); }
            set { SetValue(value, nameof(ShowDefaultActionConfig)); }
        }

        
        /// <summary>
        /// These three visibility flags follow the file-selection mode, which UpdateData fixes. No
        /// change notification is raised for them.
        /// </summary>
        public bool ShowShowDialogConfig => m_UseSelectFileAndCreateParameters;

        public bool ShowAllowMultiSelectionConfig => m_UseSelectFileAndCreateParameters;

        public bool ShowAllowedFileExtenstionsConfig => m_UseSelectFileAndCreateParameters;
        
        /// <summary>
        /// The base class has no condition editor; derived types override this.
        /// </summary>
        public virtual bool HasCondition
        {
            get { return false; }
        }

        public string Condition
        {
            get { return GetValue<string>(nameof(Condition)); }
            set { SetValue(value, nameof(Condition)); }
        }
        public string ExtendedConfiguration
        {
            get { return GetValue<string>(nameof(ExtendedConfiguration)); }
            set { SetValue(value, nameof(ExtendedConfiguration)); }
        }

        public virtual MgmtDialogAction DialogAction
        {
            get { return GetValue<MgmtDialogAction>(nameof(DialogAction)); }
            set { SetValue(value, nameof(DialogAction)); }
        }

        public bool HasDialogActions => DialogActions?.Any() == true;
        public IEnumerable<MgmtDialogAction> DialogActions
        {
            get { return GetValue<IEnumerable<MgmtDialogAction>>(nameof(DialogActions)); }
            set
            {
                // SetValue reports whether the value actually changed, and the dependent
                // HasDialogActions notification is raised only then.
                if (SetValue(value, nameof(DialogActions)))
                    RaisePropertyChanged(nameof(HasDialogActions));
            }
        }

        public string ContextMenuDisplayName
        {
            get { return GetValue<string>(nameof(ContextMenuDisplayName)); }
            set { SetValue(value, nameof(ContextMenuDisplayName)); }
        }

        public bool ShowInToolbar
        {
            get { return GetValue<bool>(nameof(ShowInToolbar)); }
            set { SetValue(value, nameof(ShowInToolbar)); }
        }

        public bool UseWholeView
        {
            get { return GetValue<bool>(nameof(UseWholeView)); }
            set
            {
                // Turning this on overwrites Condition with "ResultSize > 0". Turning it off
                // leaves the current Condition as it is.
                if (SetValue(value, nameof(UseWholeView)))
                {
                    if (UseWholeView)
                    {
                        Condition = "ResultSize > 0";
                    }
                }
            }
        }


        public string AvailableExpression
        {
            get { return GetValue<string>(nameof(AvailableExpression)); }
            set { SetValue(value, nameof(AvailableExpression)); }
        }

        public bool ShowInContextMenu
        {
            get { return GetValue<bool>(nameof(ShowInContextMenu)); }
            set { SetValue(value, nameof(ShowInContextMenu)); }
        }

        public bool IsDefault
        {
            get { return GetValue<bool>(nameof(IsDefault)); }
            set { SetValue(value, nameof(IsDefault)); }
        }

        public bool ShowDialog
        {
            get { return GetValue<bool>(nameof(ShowDialog)); }
            set
            {
                // The serialized ActionParameter includes this value, so its binding is notified
                // too. The same applies to the next two properties.
                if (SetValue(value, nameof(ShowDialog)))
                    RaisePropertyChanged(nameof(ActionParameter));
            }
        }
        
        public bool AllowMultiSelection
        {
            get { return GetValue<bool>(nameof(AllowMultiSelection)); }
            set
            {
                if (SetValue(value, nameof(AllowMultiSelection)))
                    RaisePropertyChanged(nameof(ActionParameter));
            }
        }
        
        public string AllowedFileExtensions
        {
            get { return GetValue<string>(nameof(AllowedFileExtensions)); }
            set
            {
                if (SetValue(value, nameof(AllowedFileExtensions)))
                    RaisePropertyChanged(nameof(ActionParameter));
            }
        }

        /// <summary>
        /// Empty text counts as valid. Otherwise every entry must start with '.', be longer than
        /// one character and contain no invalid file-name or path character. For example,
        /// ".pdf;.txt" passes, ";" fails because it yields no entries, and ".a; ;.b" fails because
        /// the blank middle entry becomes "".
        /// </summary>
        private bool AllowedFileExtensionsAreValid()
        {
            if (string.IsNullOrEmpty(AllowedFileExtensions))
            {
                return true;
            }

            try
            {
                var extensions = InternalGetExtenstions();
                if (extensions == null || extensions.Length == 0)
                {
                    return false;
                }

                // The union of invalid file-name and path characters is built once and then shared
                // by all instances. The dictionary removes characters that appear in both sets.
                if (c_InvalidExtensionCharacters == null)
                {
                    var characters = new Dictionary<char, object>();
                    foreach (var character in System.IO.Path.GetInvalidFileNameChars())
                    {
                        characters[character] = null;
                    }
                    foreach (var character in System.IO.Path.GetInvalidPathChars())
                    {
                        characters[character] = null;
                    }
                    c_InvalidExtensionCharacters = characters.Keys.ToArray();
                }

                foreach (var extension in extensions)
                {
                    if (string.IsNullOrEmpty(extension) ||
                        extension[0] != '.' ||
                        extension.Length <= 1 ||
                        extension.IndexOfAny(c_InvalidExtensionCharacters) >= 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }


		/// <summary>
		/// The text is split on ';', and each part is trimmed, lowercased and de-duplicated. For
		/// example, " .PDF; .pdf ;.txt" becomes [".pdf", ".txt"]. Whitespace-only parts survive the
		/// split and become empty strings after trimming.
		/// </summary>
		private string[] InternalGetExtenstions()
		{
			return AllowedFileExtensions.Trim().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(a => a.Trim().ToLower())
						.Distinct()
						.ToArray();
		}

        /// <summary>
        /// An empty array is returned both for empty text and for invalid text, so invalid input is
        /// never serialized.
        /// </summary>
        private string[] GetAllowedFileExtensionsFromModelValue()
        {
            if (!AllowedFileExtensionsAreValid() || String.IsNullOrEmpty(AllowedFileExtensions))
            {
                return Array.Empty<string>();
            }
			return InternalGetExtenstions();
		}


        private string AllowedFileExtensionsToModelValue(string[] allowedFileExtensions)
        {
            // This is the reverse of the split above. A missing array becomes empty text rather
            // than null.
            if (allowedFileExtensions == null)
            {
                return string.Empty;
            }
            return string.Join(";", allowedFileExtensions);
        }

        public virtual DialogSelectionHelper Dialog
        {
            get { return GetValue<DialogSelectionHelper>(nameof(Dialog)); }
            set
            {
                SetValue(value, nameof(Dialog));
            }
        }
#endregion

        /// <summary>
        /// Method to generate a new <see cref="MgmtViewAction"/> from the data inside the viewmodel
        /// </summary>
        /// <returns>The new action to update the old one</returns>
        public virtual MgmtViewAction GetAction()
        {
            MgmtViewAction action;
            if (this.Action != null)
            {
                // The change state is decided before any field is written. It comes from
                // HasChanges, which compares the model with Action, and an action already in the
                // Added state keeps that state.
                action = Action.Clone(Parent.Parent.Addon.ERPConnection);
                if (action.State != MgmtChangeState.Added)
                {
                    action.State = HasChanges ? MgmtChangeState.Updated : MgmtChangeState.Original;
                }
            }
            else
            {
                action = new MgmtViewAction();
                action.State = MgmtChangeState.Added;
            }

            // An existing internal name is kept. The model's Name is used only when the action has
            // none.
            if (string.IsNullOrEmpty(action.ActionName))
                action.ActionName = this.Name;
            action.DisplayName = this.DisplayName;
            action.IconName = GetValue<string>(nameof(IconName));
            action.Condition = this.Condition;
            action.ExtendedConfiguration = this.ExtendedConfiguration;
            // No selected dialog, or an empty helper, stores a null DialogId.
            action.DialogId = this.Dialog?.Dialog?.Id;
            action.DialogAction = this.DialogAction?.Name;
            action.ContextMenuDisplayName = ContextMenuDisplayName;
            action.UseWholeView = UseWholeView;
            action.AvailableExpression = AvailableExpression;
            action.ShowInToolbar = ShowInToolbar;
            action.ShowInContextMenu = ShowInContextMenu;
            action.IsDefault = IsDefault;
            // The computed getter supplies the value, so filter mode stores the criteria text and
            // file-selection mode stores freshly serialized parameters.
            action.ActionParameter = ActionParameter;
            action.GroupName = ParentName;
            return action;
        }

        /// <summary>
        /// This must be called before the dialog opens; otherwise Cancel cannot restore the values
        /// as they were when editing started.
        /// </summary>
        public void StartEdit()
        {/* in case the model may be the result of an cancelled dialog */
            m_backup = GetAction();
        }

        private bool CanSave()
        {
            // A blank or whitespace-only display name disables Save.
            if (string.IsNullOrWhiteSpace(DisplayName))
                return false;

            // The extension rule is checked only in file-selection mode, where that field is
            // shown.
            if (ShowAllowedFileExtenstionsConfig && !AllowedFileExtensionsAreValid())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save only closes the host window with a positive result. It neither builds an action nor
        /// writes to Action.
        /// </summary>
        private void PerformSave()
        {
            if (this.HelperService != null)
                HelperService.CurrentWindow.DialogResult = true;
        }

        private void PerformCancel()
        {
            // Values are restored from the snapshot before the window closes, so the model shows
            // the state it had when StartEdit was called.
            UpdateData(m_backup);

            if (this.HelperService != null)
                HelperService.CurrentWindow.DialogResult = false;
        }

        protected void PerformChangeIcon()
        {
            var view = new IconNameSelection();
            var model = new IconNameSelectionModel(IconName, view, true);
            view.DataContext = model;

            // The icon is changed only when the selection dialog returns true; a cancelled or
            // closed dialog keeps the old icon.
            if (HelperService.HostDialog(view) == true)
            {
                this.IconName = model.SelectedIconName;
            }
        }


        protected virtual bool IsGroupable => false;

        /// <summary>
        /// True only for a named action that belongs to no group and whose type is groupable.
        /// IsGroupable is false here, so only derived types can make this true.
        /// </summary>
        public bool IsActionParent
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                    return false;

                if(!string.IsNullOrEmpty(ParentName))
                    return false;

                return IsGroupable;
            }
        }

        public bool IsActionChild => true;

        public bool ShowFilterEditor
        {
            // This is false whenever Action is null, so new actions never use the filter editor.
            get { return this.Action?.ActionType == ERPActionType.ShowFilterEditor; }
        }


        /// <summary>
        /// Built lazily by AllowedFileExtensionsAreValid and then reused by every instance.
        /// </summary>
        private static char[] c_InvalidExtensionCharacters;

        #endregion
    }
}
