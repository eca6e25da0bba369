/*
 * Backs a grid in which each ERP table column can be bound to a DMS metafield through button-edit
 * commands. The constructor builds one entry per non-system column plus a single system-field
 * group. Reload collects the DMS fields used by active export configurations and clears any column
 * binding to one of them. Select opens a single-choice field picker, rejects a date/non-date
 * mismatch, stores the choice in the editor and opens the assignment dialog for date fields. Edit
 * opens that dialog, Cancel clears the binding, and all three commands are disabled when the model
 * is read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MelnoTec.Common;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
  using Connection = MelnoTec.DMS.App.Connect.Connection;
  internal class MetafieldSelectionModel : ViewModelBase
  {
    private ObservableBindingList<ColumnWithMetaField> m_fields;
    private MgmtCache m_elementCache;
    private ISMEHelperService m_HelperService;
    private MgmtEditTableModel m_tableModel;
    private List<string> m_exportFields = new List<string>();
    private object m_editLockItem = new object();
    /// <summary>
    /// m_inEditInternal is checked before the lock is taken, so a re-entrant call on the same
    /// thread while the dialog is hosted returns at once instead of opening a second dialog.
    /// </summary>
    private bool m_inEditInternal;

    public MetafieldSelectionModel(ObservableBindingList<ColumnWithMetaField> fields, MgmtEditTableModel tableModel, ISMEHelperService helperService, bool isReadonly)
    {
      m_tableModel = tableModel;
      m_HelperService = helperService;
      m_elementCache = tableModel.ElementCache;
      m_fields = fields;
      IsReadOnly = isReadonly;

      // System fields are filtered out of the regular entries here and reach the grid only through
      // the one group entry appended last.
      MgmtTableWrapperBase tableWithSystemFields = new MgmtTableWrapper(m_tableModel.GetTable(true), m_elementCache);
      var result = tableWithSystemFields.Fields
          .Where(aField => !aField.IsSystemField)
          .Select(col => new TableColumnWithMetaField(null, col, m_fields, m_elementCache, string.Empty)).ToList();
      result.Add(TableColumnWithMetaField.GetSystemGroup(null, m_elementCache, tableWithSystemFields, m_fields));
      Columns = new ObservableBindingList<TableColumnWithMetaField>(result);

      CancelCommand = new DelegateCommand<ButtonEdit>(DoCancel, CanCancel);
      // Select is not run directly; it is queued through the helper service's InvokeAsync.
      SelectCommand = new DelegateCommand<ButtonEdit>((ButtonEdit obj) => m_HelperService.InvokeAsync(() => DoSelect(obj)), CanSelect);
      EditCommand = new DelegateCommand<ButtonEdit>(DoEdit, CanEdit);
    }

    /// <summary>
    /// Rebuilds m_exportFields from scratch on each call. Only active export configurations
    /// contribute, and only their fields with a non-empty DMS field; duplicates are kept. DoSelect
    /// later passes these ids to the picker.
    /// </summary>
    public void Reload()
    {
      var tdata = m_tableModel.GetTable(true);
      m_exportFields.Clear();
      if (tdata.ExportConfigurations != null)
      {
        m_exportFields.AddRange(tdata.ExportConfigurations
            .Where(a => a.IsActive)
            .SelectMany(a => a.Fields.Where(f => !string.IsNullOrEmpty(f.DMSField))
                .Select(f => f.DMSField)));
      }

      HasExportConfigFields = m_exportFields.Any();

      if (HasExportConfigFields)
      {
        foreach (var aField in Columns)
        {
          // For example, if an active export configuration maps DMS field X and a column entry is
          // bound to X, that entry's Field is set to null.
          if (aField.Field?.Id != null && m_exportFields.Contains(aField.Field.Id))
            aField.Field = null;
        }
      }
    }

    public bool HasExportConfigFields
    {
      get => GetValue<bool>();
      private set => SetValue<bool>(value);
    }

    public bool IsReadOnly
    {
      get => GetValue<bool>();
      private set => SetValue<bool>(value);
    }

    /// <summary>
    /// Resolves a column path split on Constants.CrossCharSeparator by walking references, and only
    /// Reference columns let the walk continue into their referenced table. For example, path A
    /// then B succeeds when A is a reference column and B is a field of its table. If A is not a
    /// reference, no fields are left for B and the method returns false.
    /// </summary>
    private bool FieldExists(string fieldName)
    {
      if (string.IsNullOrEmpty(fieldName))
        return false;

      string[] ids = fieldName.Split(new string[] { Constants.CrossCharSeparator }, StringSplitOptions.RemoveEmptyEntries);

      IEnumerable<MgmtFieldWrapperBase> currentFields = Columns.Select(a => a.Column);
      for (int i = 0; i < ids.Length; i++)
      {
        if (currentFields == null || !currentFields.Any())
          return false;

        var aCurrent = currentFields.FirstOrDefault(a => a?.ColumnName == ids[i]);
        if (aCurrent == null)
        {
          // A segment not found among the regular columns may still name a system-group field, but
          // only when it is the last segment of the path.
          if (Columns.Any(a => a.IsSystemGroup) && i == ids.Length - 1 &&
            Columns.FirstOrDefault(a => a.IsSystemGroup).Fields.Any(a => a.ColumnName == ids[i]))
          {
            return true;
          }
          else
            return false;
        }

        if (aCurrent.Type == ERPDataType.Reference)
          currentFields = aCurrent.ReferencedTable.Fields;
        else
          currentFields = null;
      }

      return true;
    }

    private void DoSelect(ButtonEdit obj)
    {
      try
      {
        // The picker receives, as SelectedFields, the DMS fields of existing bindings whose column
        // path still resolves, plus all export-configuration fields.
        List<string> alloedFields = new List<string>(m_fields.Where(f => FieldExists(f.ColumnName)).Select(f => f.Field));
        alloedFields.AddRange(m_exportFields);
        var selectResult = Helper.MelveVo.SelectFields(new SelectFieldsRequest()
        {
          MultiSelection = false,
          Connection = m_elementCache.DMSConnection.URI.ToString(),
          SelectedFields = alloedFields.ToArray(),
          ParentWindow = m_HelperService
        });

        if (selectResult.SelectedFields != null)
        {
          var selField = selectResult.SelectedFields.FirstOrDefault();
          MetaField aField = m_elementCache.DMSConnection.GetFieldData(new string[] { selField }).FirstOrDefault();
          TableColumnWithMetaField anCol = (obj.Tag as TableColumnWithMetaField);
          // DATUM is the DMS type compared against the ERP DateTime type. A date metafield may go
          // only to a DateTime column and the reverse; on a mismatch a message is shown and
          // nothing is stored.
          bool isDateCol = (aField.Type == "DATUM");
          bool isDateValue = (anCol.Column.Type == global::MelnoTec.ERP.Connection.ERPDataType.DateTime);
          if (isDateValue && !isDateCol)
            m_HelperService.ShowMessage(tr._("Ausgewähltes Feld muss ein Datum enthalten!"), tr._("Metafeldauswahl"), MessageButton.OK, MessageIcon.Error);
          else if (!isDateValue && isDateCol)
            m_HelperService.ShowMessage(tr._("Ausgewähltes Feld kann kein Datum enthalten!"), tr._("Metafeldauswahl"), MessageButton.OK, MessageIcon.Error);
          else
          {
            obj.EditValue = new FieldIdWithName(m_elementCache.DMSConnection) { Id = selField };
            // A newly chosen field discards the column's previous assignment config, and for date
            // fields the assignment dialog is then opened through DoEdit.
            if (anCol != null)
              anCol.Config = null;
            if (aField.Type == "DATUM")
              DoEdit(obj);
          }
        }
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        m_HelperService.ShowMessage(ex.Message, tr._("Metafeldauswahl"), MessageButton.OK, MessageIcon.Error);
      }
    }

    private void DoEdit(ButtonEdit edit)
    {
      // BeginInvoke queues the dialog on the dispatcher, so DoEditInternal runs after the calling
      // command handler has returned.
      m_HelperService.ThreadDispatcher.BeginInvoke(new Action(() =>
      {
        DoEditInternal(edit);
      }));
    }

    private void DoEditInternal(ButtonEdit edit)
    {
      if (m_inEditInternal)
        return;

      lock (m_editLockItem)
      {
        m_inEditInternal = true;
        try
        {
          FieldIdWithName fieldId = edit.EditValue as FieldIdWithName;
          TableColumnWithMetaField metaColumn = edit.Tag as TableColumnWithMetaField;
          // If the editor has no FieldIdWithName value or no TableColumnWithMetaField tag, nothing
          // opens; the finally block still resets the flag.
          if (fieldId == null || metaColumn == null)
            return;
          var dialogModel = new TableFieldAssignmentModel(m_elementCache, fieldId.Id, metaColumn);
          TableFieldAssignment dlg = new TableFieldAssignment();
          dlg.DataContext = dialogModel;
          m_HelperService.HostDialog(dlg);
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          m_HelperService.ShowMessage(ex.Message, tr._("Metafeldauswahl"), MessageButton.OK, MessageIcon.Error);
        }
        finally
        {
          m_inEditInternal = false;
        }
      }
    }
    /// <summary>
    /// Edit and Cancel need an editable model and a value in the editor, while Select needs only an
    /// editable model.
    /// </summary>
    private bool CanEdit(ButtonEdit edit)
    {
      return !IsReadOnly && edit?.EditValue != null;
    }
    /// <summary>
    /// Clears both the column's assignment config and the editor value, so the binding and its
    /// settings are removed together.
    /// </summary>
    private void DoCancel(ButtonEdit edit)
    {
      TableColumnWithMetaField anCol = (edit.Tag as TableColumnWithMetaField);
      if (anCol != null)
        anCol.Config = null;
      edit.EditValue = null;
    }
    private bool CanCancel(ButtonEdit edit)
    {
      return !IsReadOnly && edit?.EditValue != null;
    }
    private bool CanSelect(ButtonEdit edit)
    {
      return !IsReadOnly;
    }

    public DelegateCommand<ButtonEdit> CancelCommand { get; private set; }
    public DelegateCommand<ButtonEdit> SelectCommand { get; private set; }
    public DelegateCommand<ButtonEdit> EditCommand { get; private set; }
    public ObservableBindingList<TableColumnWithMetaField> Columns { get; private set; }
  }
}
