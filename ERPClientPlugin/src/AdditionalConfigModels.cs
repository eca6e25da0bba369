/*
 * Configuration model behind a reference column's settings dialog. The class attributes register
 * an Actions tab, a View tab and two yes/no options, and the boolean options are stored as config
 * values. The model builds its pieces lazily in a fixed chain. Reading Model first builds View, a
 * view over the referenced table's fields. Reading ActionModel needs Model, View and Table.
 * GetView returns null until Model exists. ReleaseData disposes only the column view model and
 * drops the action model built on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Has no members, so only its presence on a member can matter.
    /// </summary>
    internal class ReadOnlyAttribute : Attribute
    {
        public ReadOnlyAttribute()
        {
        }
    }

    /// <summary>
    /// The Actions and View tabs are offered only while IsRegularColumn is true. The read-only edit
    /// option also reads AllowReadOnlyRefEditExpr and allows field references in that expression.
    /// </summary>
    [SimpleConfigDialog(SettingsType.AdditionalActions, "", 19, TabName = "Aktionen", PropertyNames = new string[] { nameof(ActionModel) }, AvailableProperty = nameof(IsRegularColumn), WithoutLabel = true)]
    [SimpleConfigDialog(SettingsType.TableColumnsRef, "", 20, TabName = "Ansicht", PropertyNames = new string[] { nameof(Model) }, AvailableProperty = nameof(IsRegularColumn), WithoutLabel = true)]
    [SimpleConfigDialog(SettingsType.Boolean, "Bearbeiten des Datensatzes trotz Schreibschutz erlauben", 17, PropertyNames = new string[] { nameof(AllowReadOnlyRefEdit) }, ExpressionProperty = nameof(AllowReadOnlyRefEditExpr), AvailableProperty = nameof(IsReadOnlyRefEditSupported), AllowFieldsInExpression = true)]
    [SimpleConfigDialog(SettingsType.Boolean, "Dokumenten- und Verzeichnisvorschau anzeigen", 18, PropertyNames = new string[] { nameof(ShowPreview) })]
    internal class RefColDialogConfigModel : ConfigModelBase
    {
        // Attribute arguments must be compile-time constants, so the dialog captions cannot go
        // through tr._ there. Repeating them here marks them for translation.
        private static readonly string[] _attributeTranslationMarking = new string[]
        {
            tr._("Bearbeiten des Datensatzes trotz Schreibschutz erlauben"),
            tr._("Dokumenten- und Verzeichnisvorschau anzeigen"),
            tr._("Aktionen"),
            tr._("Ansicht")
        };
        
        // Lazily built caches; ReleaseData clears m_model and m_viewActionModel together, while
        // m_view and m_table persist.
        private MgmtViewActionsModelBase m_viewActionModel;
        private MgmtView m_view;
        private MgmtTableWrapperBase m_table;
        private MgmtDialogColumnViewModel m_model;

        public RefColDialogConfigModel()
        {
        }
        
        // A column that references an interface is not regular, which hides both tabs and makes
        // GetView return null.
        public bool IsRegularColumn => !Column.ReferencedInterfaceId.HasValue;

        // Replaces the cached view, so the next View read skips the build and uses this one.
        public override void SetView(MgmtView view)
        {
            View = view;
        }

        [ConfigValue("show_preview", ERPConfigType.Boolean, false)]
        public bool ShowPreview
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [ConfigValue("allow_read_only_ref_edit", ERPConfigType.Boolean, false)]
        public bool AllowReadOnlyRefEdit
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        // The expression string that goes with AllowReadOnlyRefEdit; it defaults to null.
        [ConfigValue("allow_read_only_ref_edit_expression", ERPConfigType.String, null)]
        public string AllowReadOnlyRefEditExpr
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        // Always true, so the read-only edit option is always offered.
        public bool IsReadOnlyRefEditSupported => true;

        private MgmtView View
        {
            get
            {
                // Built on the first read only. Text, Memo and system fields are left out. For
                // example, a table with a short text field, a memo field and a system key yields a
                // single view column.
                if (m_view == null)
                {
                    m_view = new MgmtView();
                    m_view.State = MgmtChangeState.Unchanged;

                    m_view.Columns = Column.ReferencedTable.Fields
                        .Where((a) => a.Type != ERPDataType.Text && a.Type != ERPDataType.Memo && !a.IsSystemField)
                        .Select(a => a.ToViewColumn(null, null, null, SortOrder.None)).ToArray();

                    m_view.ApplicationId = ApplicationId;

                    var actions = new List<MgmtViewAction>();
                    // The view gets exactly two actions, create and edit, both passed true.
                    actions.Add(ViewActionHelper.CreateAction(ViewActionHelper.CREATE_ACTION, true, null));
                    actions.Add(ViewActionHelper.CreateAction(ViewActionHelper.EDIT_ACTION, true, null));

                    m_view.Actions = actions.ToArray();

                    Column.ReferencedTable.SetTable(m_view);

                    m_view.ViewConfig = new ERPViewConfiguration();
                }

                // This runs on every read, so a view supplied through SetView also gets filtering
                // enabled. That view must carry a non-null ViewConfig.
                m_view.ViewConfig.AllowFilter = true;
                return m_view;
            }
            set => m_view = value;
        }

        // m_view is read as a field, not through View. It is already populated here because
        // building m_model reads View.
        public override MgmtView GetView()
        {
            if (m_model != null && IsRegularColumn)
                return m_model.GetView(m_view, m_viewActionModel);
            
            return null;
        }

        public MgmtTableWrapperBase Table
        {
            // Caches Column.ReferencedTable on the first read. The setter discards assigned
            // values, as do the setters of ActionModel and Model.
            get
            {
                if (m_table == null)
                    m_table = Column.ReferencedTable;

                return m_table;
            }
            set { }
        }

        public object ActionModel
        {
            get
            {
                // Passing Model, View and Table builds each of them first if needed. If
                // construction throws, the error is logged and null is returned. The field stays
                // null, so the next read tries again.
                if (m_viewActionModel == null)
                {
                    try
                    {
                        m_viewActionModel = new MgmtViewActionsDialogModel(Model, View, Table, false);

                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                return m_viewActionModel;
            }
            set { }
        }

        public override bool HasChanges
        {
            get
            {
                // Reading Model here builds the column view model if it does not exist yet. Its
                // changes count only once it reports IsLoaded. The action model is read through
                // its field, so it is not built.
                if (Model?.IsLoaded == true && Model.HasChanges)
                    return true;

                if (m_viewActionModel?.HasChanges == true)
                    return true;

                return false;
            }
        }

        public MgmtDialogColumnViewModel Model
        {
            get
            {
                if (m_model == null)
                {
                    try
                    {
                        var table = Column.ReferencedTable;
                        // Uses the View's config and columns, so View is built first. A null
                        // HelperService passes a null dispatcher. A failure is logged and leaves
                        // m_model null, so the next read retries.
                        m_model = new MgmtDialogColumnViewModel(Parent.HelperService?.ThreadDispatcher, Parent.ElementCache, table, View.ViewConfig, View.Columns, IsReadOnly, false, false, this);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                return m_model;
            }
            set { }
        }

        // Only the model is disposed, and the action model built on it is dropped. The view and
        // table stay cached, so a later Model read rebuilds against the same view.
        public override void ReleaseData()
        {
            if (m_model != null)
            {
                m_model.Dispose();
                m_model = null;
                m_viewActionModel = null;
            }
        }
    }
}
