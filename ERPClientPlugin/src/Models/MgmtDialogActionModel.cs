/*
 * Edits one dialog action for the management dialog. The constructor clones the action twice.
 * m_action is the reference for change detection and the base for GetAction; m_backup is the
 * snapshot that Cancel restores. The editable values live in bindable properties, so HasChanges
 * and GetAction compare or copy them against m_action. StartEdit refreshes the snapshot and
 * PerformCancel writes it back and closes the window with false. The three export choices map onto
 * the ExportAction and ExportShowDialog flags through SelectedExportHelper.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using MelnoTec.SME.SharedTypes;
using DevExpress.Mvvm;
using Clipboard = System.Windows.Clipboard;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
  internal class MgmtDialogActionModel : ViewModelBase
  {
    private MgmtDialogAction m_action;
    private MgmtDialogAction m_backup;

    private ObservableCollection<DialogAcitonExportHelper> m_exportHelper;

    /// <summary>
    /// Both clones come from the incoming action, so the caller's object itself is never edited
    /// here.
    /// </summary>
    public MgmtDialogActionModel(MgmtDialogActionsModel parent, MgmtDialogAction action)
    {
      Parent = parent;

      m_action = action.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);
      m_backup = action.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);

      Name = action.Name;
      DisplayName = action.DisplayName;
      IconName = action.IconName;
      ShowInToolbar = action.ShowInToolbar;
      ExportAction = action.ExportAction;
      ExportShowDialog = action.ExportShowDialog;
      // The helper setter copies the entry's flags, so the two export properties set just above
      // take the entry's values. For example, ExportAction false with ExportShowDialog true
      // matches "No export" and leaves ExportShowDialog false.
      SelectedExportHelper = FindExportHelper(action);

      CloseDialog = action.CloseDialog;
      Function = action.Function;
      SingleEntityOnly = action.SingleEntityOnly;
      AvailableExpression = action.AvailableExpression;

      ExtendedConfiguration = action.ExtendedConfiguration;

      ChangeIconCommand = new DelegateCommand(PerformChangeIcon);

      CancelCommand = new DelegateCommand(PerformCancel);
      SaveCommand = new DelegateCommand(PerformSave, CanSave);

      CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);
    }

    /// <summary>
    /// Resolved through the service container on every access and may be null.
    /// </summary>
    private ISMEHelperService HelperService
    {
      get { return this.GetService<ISMEHelperService>(); }
    }

    public MgmtDialogActionsModel Parent { get; private set; }

    /// <summary>
    /// New actions always count as changed; otherwise each edited property is compared with
    /// m_action, not with the StartEdit snapshot.
    /// </summary>
    public bool HasChanges
    {
      get
      {
        if (
            m_action.State == MgmtChangeState.New ||
            Name != m_action.Name ||
            DisplayName != m_action.DisplayName ||
            IconName != m_action.IconName ||
            ShowInToolbar != m_action.ShowInToolbar ||

            ExportAction != m_action.ExportAction ||
            ExportShowDialog != m_action.ExportShowDialog ||
            CloseDialog != m_action.CloseDialog ||
            Function != m_action.Function ||
            AvailableExpression != m_action.AvailableExpression ||
            ExtendedConfiguration != m_action.ExtendedConfiguration ||
            SingleEntityOnly != m_action.SingleEntityOnly
            )
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Refreshes the snapshot, so a later cancel returns to the values current at this call rather
    /// than those from construction.
    /// </summary>
    public void StartEdit()
    {
      // Daten für Änderungsabgleich sichern
      m_backup.Name = Name;
      m_backup.DisplayName = DisplayName;
      m_backup.IconName = IconName;
      m_backup.ShowInToolbar = ShowInToolbar;

      m_backup.ExportAction = ExportAction;
      m_backup.ExportShowDialog = ExportShowDialog;
      m_backup.CloseDialog = CloseDialog;
      m_backup.Function = Function;
      m_backup.SingleEntityOnly = SingleEntityOnly;
      m_backup.ExtendedConfiguration = ExtendedConfiguration;
      m_backup.AvailableExpression = AvailableExpression;
    }

    /// <summary>
    /// Returns a fresh clone of m_action with the edited values, so state and fields not edited
    /// here are carried over.
    /// </summary>
    public MgmtDialogAction GetAction()
    {
      MgmtDialogAction action = m_action.Clone(Parent.Parent.ElementCache.Addon.ERPConnection);

      action.Name = Name;
      action.DisplayName = DisplayName;
      action.IconName = IconName;
      action.ShowInToolbar = ShowInToolbar;
      action.ExportAction = ExportAction;
      action.ExportShowDialog = ExportShowDialog;
      action.ExtendedConfiguration = ExtendedConfiguration;
      action.CloseDialog = CloseDialog;
      action.AvailableExpression = AvailableExpression;
      action.Function = Function;
      action.SingleEntityOnly = SingleEntityOnly;

      // Objekt als geändert markieren, wenn es bearbeitet wurde
      if (action.State == MgmtChangeState.Synchron && HasChanges)
      {
        action.State = MgmtChangeState.Update;
      }

      return action;
    }

    public string Name
    {
      get { return GetValue<string>(); }
      set { SetValue(value); }
    }

    public string DisplayName
    {
      get { return GetValue<string>(); }
      set { SetValue(value); }
    }

    public string IconName
    {
      get { return GetValue<string>(); }
      set { SetValue(value); }
    }

    public string Function
    {
      get { return GetValue<string>(); }
      set { SetValue(value); }
    }

    public bool ShowInToolbar
    {
      get { return GetValue<bool>(); }
      set { SetValue(value); }
    }

    public bool ExportAction
    {
      get { return GetValue<bool>(); }
      set { SetValue(value); }
    }

    public bool ExportShowDialog
    {
      get { return GetValue<bool>(); }
      set { SetValue(value); }
    }

    public bool CloseDialog
    {
      get { return GetValue<bool>(); }
      set { SetValue(value); }
    }

    public bool SingleEntityOnly
    {
      get { return GetValue<bool>(); }
      set { SetValue(value); }
    }

    public string AvailableExpression
    {
      get { return GetValue<string>(); }
      set { SetValue(value); }
    }

    public string ExtendedConfiguration
    {
      get { return GetValue<string>(); }
      set { SetValue(value); }
    }

    /// <summary>
    /// Always true, so selecting an export entry always copies its flags.
    /// </summary>
    public bool CanShowDialogWithScript
    {
      get { return true; }
    }

    /// <summary>
    /// Command for opening the dialog box to select a new icon.
    /// </summary>
    public DelegateCommand ChangeIconCommand
    {
      get { return GetValue<DelegateCommand>(); }
      set { SetValue(value); }
    }

    public DelegateCommand SaveCommand
    {
      get { return GetValue<DelegateCommand>(); }
      set { SetValue(value); }
    }

    public DelegateCommand CopyInternalNameCommand
    {
      get { return GetValue<DelegateCommand>(); }
      set { SetValue(value); }
    }

    public DelegateCommand CancelCommand
    {
      get { return GetValue<DelegateCommand>(); }
      set { SetValue(value); }
    }

    #region Helper

    /// <summary>
    /// Check whether the internal name can be copied to the clipboard.
    /// </summary>
    /// <returns><see langword="true"/> if the name can be copied, otherwise <see langword="false"/>.</returns>
    private bool CanCopyInternalName()
    {
      return !string.IsNullOrEmpty(Name);
    }

    /// <summary>
    /// Copy the internal name to the clipboard.
    /// </summary>
    private void DoCopyInternalName()
    {
      // Clipboard access can throw, for example when another process holds it, so the error is
      // logged instead of passed on.
      try
      {
        Clipboard.SetText(Name);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
    }

    /// <summary>
    /// Prüft, ob Anzeigename und Funktion gesetzt sind und die Aktion gespeichert werden kann.
    /// </summary>
    private bool CanSave()
    {
      // Display name and function must both contain non-whitespace text before SaveCommand can
      // run.
      if (string.IsNullOrWhiteSpace(DisplayName))
      {
        return false;
      }

      if (string.IsNullOrWhiteSpace(Function))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Saving only closes the window with true; the edited values stay in the properties for
    /// GetAction to pick up.
    /// </summary>
    private void PerformSave()
    {
      if (HelperService != null)
      {
        // Fenster schliessen
        HelperService.CurrentWindow.DialogResult = true;
      }
    }

    private void PerformCancel()
    {
      // Alle Änderungen verwerfen

      Name = m_backup.Name;
      DisplayName = m_backup.DisplayName;
      IconName = m_backup.IconName;
      ShowInToolbar = m_backup.ShowInToolbar;

      // The selected entry is reset first; the flags below are then restored exactly as saved.
      SelectedExportHelper = FindExportHelper(m_backup);
      ExportAction = m_backup.ExportAction;
      CloseDialog = m_backup.CloseDialog;
      Function = m_backup.Function;
      SingleEntityOnly = m_backup.SingleEntityOnly;
      AvailableExpression = m_backup.AvailableExpression;

      ExtendedConfiguration = m_backup.ExtendedConfiguration;
      ExportShowDialog = m_backup.ExportShowDialog;

      // Fenster schliessen
      if (HelperService != null)
      {
        HelperService.CurrentWindow.DialogResult = false;
      }
    }

    #endregion

    #region ExportHelper

    /// <summary>
    /// Prefers the entry matching both flags and otherwise takes the first entry with the same
    /// ExportAction. Because of the list order, ExportAction true without an exact match resolves
    /// to "Silently export directly".
    /// </summary>
    private DialogAcitonExportHelper FindExportHelper(MgmtDialogAction action)
    {
      return ExportHelper.FirstOrDefault(a => a.ExportAction == action.ExportAction && a.ExportShowDialog == action.ExportShowDialog) ?? ExportHelper.FirstOrDefault(a => a.ExportAction == action.ExportAction);
    }

    public DialogAcitonExportHelper SelectedExportHelper
    {
      get { return GetValue<DialogAcitonExportHelper>(); }
      set
      {
        // Flags are copied only when the selection actually changes; selecting the current entry
        // again leaves them as they are.
        if (SetValue(value) && CanShowDialogWithScript)
        {
          ExportAction = value.ExportAction;
          ExportShowDialog = value.ExportShowDialog;
        }
      }
    }

    public ObservableCollection<DialogAcitonExportHelper> ExportHelper
    {
      get
      {
        // Built once on first access. The order of the three entries decides the fallback in
        // FindExportHelper.
        if (m_exportHelper == null)
        {
          m_exportHelper = new ObservableCollection<DialogAcitonExportHelper>();

          m_exportHelper.Add(new DialogAcitonExportHelper
          {
            Name = tr._("No export"),
            ExportAction = false,
            ExportShowDialog = false,
            IconName = "Data/Export16.svg"
          });

          m_exportHelper.Add(new DialogAcitonExportHelper
          {
            Name = tr._("Silently export directly"),
            ExportAction = true,
            ExportShowDialog = false,
            IconName = "Data/NoParameter16.svg"
          });

          m_exportHelper.Add(new DialogAcitonExportHelper
          {
            Name = tr._("Export via dialog"),
            ExportAction = true,
            ExportShowDialog = true,
            IconName = "Data/Parameter16.svg"
          });
        }

        return m_exportHelper;
      }
    }

    #endregion

    #region Command Handler

    /// <summary>
    /// The icon is changed only when the dialog returns true, and a null selection is stored as an
    /// empty string.
    /// </summary>
    private void PerformChangeIcon()
    {
      IconNameSelection dialog = new IconNameSelection();
      IconNameSelectionModel model = new IconNameSelectionModel(IconName, dialog, true);

      dialog.DataContext = model;
      if (HelperService.HostDialog(dialog) == true)
      {
        IconName = model.SelectedIconName ?? string.Empty;
      }
    }

    #endregion
  }
}
