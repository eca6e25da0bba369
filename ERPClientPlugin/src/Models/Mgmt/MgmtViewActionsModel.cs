/*
 * Builds the action setup for one management view: it turns the view's stored actions into action
 * models and builds the menu of actions a user can add to the view. The constructor splits the
 * table's scan profiles into a create list and an edit list, records scheduler mode and the
 * dashboard flag, and then calls the inherited Init. Each menu command creates an action model and
 * hands it to PerformAddAction or PerformDirectAddAction. Many commands have a can-execute check
 * that looks into Actions, so that entry is disabled while a matching action already exists.
 * FillActions rebuilds Actions from View.Actions and sorts stored entries that no longer apply
 * into m_forDeleteActions or m_ignoredActions.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    /// <summary>
    /// Uses the shared Actions, AddActionItems, Table, View and Parent members of
    /// MgmtViewActionsModelBase. The two scan profile lists are what connect the menu built in
    /// FillAddActions with the models rebuilt in FillActions.
    /// </summary>
    class MgmtViewActionsModel : MgmtViewActionsModelBase
    {
        /// <summary>
        /// Holds the profiles whose AddToExistingEntry is true. They are handed to every dialog
        /// model for an edit action, both from the menu and from FillActions.
        /// </summary>
        private ObservableCollection<MgmtScanProfile> m_editScanProfiles;
        /// <summary>
        /// Holds the profiles whose AddToExistingEntry is false. They are handed to dialog models
        /// for insert and new actions and to the create entry of the menu.
        /// </summary>
        private ObservableCollection<MgmtScanProfile> m_createScanProfiles;

        /// <summary>
        /// Copied from the parent's IsScheduler. When true, the CSV, Excel and open-in-Excel export
        /// entries are left off the menu, and stored AT_Scan actions are dropped when Actions is
        /// rebuilt.
        /// </summary>
        private bool m_IsScheduler = false;
        /// <summary>
        /// When true, FillAddActions leaves out the record entries and every full-mode entry except
        /// the export submenu.
        /// </summary>
        private bool m_forDashboard;

        /// <summary>
        /// con
        /// </summary>
        public MgmtViewActionsModel(MgmtEditViewModel parent, MgmtView view, MgmtTableWrapperBase table, bool fullMode, bool forDashobard = false)
               : base(parent, view, table, fullMode)
        {
            // The lists are filled once here and are new collections. Profiles added to
            // table.ScanProfiles later do not appear in either list until a new model is built.
            m_editScanProfiles = new ObservableCollection<MgmtScanProfile>(table.ScanProfiles.Where(a => a.AddToExistingEntry == true));
            m_createScanProfiles = new ObservableCollection<MgmtScanProfile>(table.ScanProfiles.Where(a => a.AddToExistingEntry == false));
            // The constructor reads parent.IsScheduler directly, so parent must not be null.
            m_IsScheduler = parent.IsScheduler;
            m_forDashboard = forDashobard;

            // Init runs only after both profile lists and both flags are assigned. Calling it
            // earlier would leave them unset for anything it reaches.
            Init();
        }

        /// <summary>
        /// This model always reports support for the whole view.
        /// </summary>
        public override bool IsWholeViewSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Fills AddActionItems in a fixed order: record entries, then in full mode delete and
        /// discard entries, entity creation, analysis, import and export, then reference linking,
        /// creation in entity groups, and the three special actions. Only the last groups are added
        /// in every mode. Each command builds its action model when it is clicked, not when the
        /// menu is built.
        /// </summary>
        protected override void FillAddActions()
        {
            // The create, edit, view and clone entries have no can-execute check, so each can be
            // added more than once. Only the create and edit entries receive a scan profile list.
            if (!m_forDashboard)
            {
                AddActionItems.Add(new BarButtonItem() { Content = tr._("Vorhandenen Datensatz neu anlegen"), Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.CREATE_ACTION, true), m_createScanProfiles)); }) });
                AddActionItems.Add(new BarButtonItem() { Content = tr._("Vorhandenen Datensatz bearbeiten"), Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.EDIT_ACTION, true), m_editScanProfiles)); }) });
                AddActionItems.Add(new BarButtonItem() { Content = tr._("Vorhandenen Datensatz anzeigen"), Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.VIEW_ACTION, true))); }) });
                AddActionItems.Add(new BarButtonItem() { Content = tr._("Vorhandenen Datensatz duplizieren"), Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.CLONE_ACTION, true))); }) });
            }

            // This one variable is reused for several submenus. Each submenu is added to
            // AddActionItems before the variable is pointed at the next one.
            BarSubItem ACreatedItem = null;

            if (FullMode)
            {
                if (!m_forDashboard)
                {
                    // The delete entry is disabled while any action of type AT_Update is present.
                    // The discard entry on the next line is disabled while any action of type
                    // AT_ClearDatabase is present.
                    AddActionItems.Add(new BarButtonItem() { Content = tr._("Vorhandenen Datensatz löschen"), Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.DELETE_ACTION, true))); }, () => { return !Actions.Any(a => a.ActionType == ERPActionType.AT_Update); }) });
                    AddActionItems.Add(new BarButtonItem() { Content = tr._("neuen, ungespeicherten Datensatz verwerfen"), Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.DESTROY_ACTION, true))); }, () => { return !Actions.Any(a => a.ActionType == ERPActionType.AT_ClearDatabase); }) });

                    // Adds one submenu entry per field of type Entity. With no such field, no
                    // submenu is added at all.
                    if (Table.Fields.Count(a => a.Type == ERPDataType.Entity) > 0)
                    {
                        ACreatedItem = new BarSubItem() { Content = tr._("Neue Datensätze für ... anlegen") };
                        foreach (var item in Table.Fields.Where(a => a.Type == ERPDataType.Entity))
                        {

                            ACreatedItem.Items.Add(new BarButtonItem() { Content = item.DisplayName, Command = new DelegateCommand(
                            
                            () =>
                            {
                                // Each loop pass captures its own item, so every command creates
                                // the action for the field it was built for.
                                PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateSelectFileAndCreateAction(item)));
                            }
                            
                            ) });
                        }
                        AddActionItems.Add(ACreatedItem);
                    }

                    // The null-conditional chain yields null if Parent is not an MgmtEditViewModel
                    // or has no pivot views model or views. Comparing null with 0 is false, so
                    // those cases fall through to the single entry in the else branch.
                    MgmtEditViewModel pivotModel = Parent as MgmtEditViewModel;
                    if (pivotModel?.PivotViewsModel?.Views?.Count > 0)
                    {
                        // With pivot views present, analysis becomes a submenu: first an entry for
                        // a new analysis view, then a separator, then one entry per existing pivot
                        // view.
                        ACreatedItem = new BarSubItem() { Content = ViewActionHelper.ANALYZE_DATA_ACTION.DisplayName };

                        ACreatedItem.Items.Add(new BarButtonItem()
                        {
                            Content = tr._("Neue Auswertungs-Ansicht anlegen"),
                            Command = new DelegateCommand(() => 
                            { 
                                // This entry and the single entry in the else branch build the
                                // same action and use the same rule. They are disabled while an
                                // AT_AnalyzeData action with an empty or null parameter exists.
                                PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.ANALYZE_DATA_ACTION, true), null, tr._("Neue Auswertungs-Ansicht"))); 
                            },
                            () => { return !Actions.Any(a => a.ActionType == ERPActionType.AT_AnalyzeData && string.IsNullOrEmpty(a.ActionParameter)); }
                            )
                        });
                        ACreatedItem.Items.Add(new BarItemSeparator());

                        // Each pivot view entry stores the view's Id as the action parameter and
                        // is disabled once an AT_AnalyzeData action with that Id exists. For a
                        // view named Sales, the display name becomes the analysis display name
                        // followed by " - Sales".
                        foreach (var item in pivotModel.PivotViewsModel.Views)
                        {
                            ACreatedItem.Items.Add(new BarButtonItem()
                            {
                                Content = item.Name,
                                Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.ANALYZE_DATA_ACTION, false, item.Id), null, item.Name).SetDisplayName(ViewActionHelper.ANALYZE_DATA_ACTION.DisplayName + " - " + item.Name)); }, () => { return !Actions.Any(a => a.ActionType == ERPActionType.AT_AnalyzeData && a.ActionParameter == item.Id); })
                            });
                        }
                        AddActionItems.Add(ACreatedItem);
                    }
                    else
                    {
                        AddActionItems.Add(new BarButtonItem()
                        {
                            Content = ViewActionHelper.ANALYZE_DATA_ACTION.DisplayName,
                            Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.ANALYZE_DATA_ACTION, true), null, tr._("Neue Auswertungs-Ansicht"))); }, () => { return !Actions.Any(a => a.ActionType == ERPActionType.AT_AnalyzeData && string.IsNullOrEmpty(a.ActionParameter)); })
                        });
                    }

                    // This separator closes the analysis group. The import submenu that follows
                    // always holds at least the XML import entry, so it is never empty.
                    AddActionItems.Add(new BarItemSeparator());

                    BarSubItem importItem = new BarSubItem() { Content = tr._("Datensätze importieren") };

                    // The XML import action carries "*.xml" as its parameter. It is treated as
                    // already present when any action has the same name.
                    importItem.Items.Add(new BarButtonItem() { Content = ViewActionHelper.XML_IMPORT_ACTION.DisplayName, Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.XML_IMPORT_ACTION, true, "*.xml"))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.XML_IMPORT_ACTION.ActionName); }) });

                    // With no import configurations, only the XML entry and possibly the scan
                    // entries appear.
                    if (Table.ImportConfigurations != null)
                    {
                        foreach (MgmtImportConfiguration importConfig in Table.ImportConfigurations)
                        {
                            // Each configuration entry is disabled once an AT_Import action exists
                            // whose parameter equals the configuration's InternalName. FillActions
                            // keeps stored import actions by the same key.
                            importItem.Items.Add(new BarButtonItem()
                            {
                                Content = ViewActionHelper.GetDisplayName(importConfig),
                                Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateImportAction(importConfig))); },
                                                            () => { return !Actions.Any(a => (a.ActionType == ERPActionType.AT_Import) && (a.ActionParameter == importConfig.InternalName)); })
                            });

                            // A template entry is added only if the factory returns an import type
                            // that can create a template. It is disabled by an
                            // AT_ImportConfigurationXsd action with the same InternalName.
                            var iType = ImportModelFactory.GetImportType(importConfig.ImportType);
                            if( iType != null && iType.CanCreateTemplate )
                            {
                                importItem.Items.Add(new BarButtonItem()
                                {
                                    Content = ViewActionHelper.GetDisplayName(importConfig) + " - " + ViewActionHelper.IMPORT_TEMPLATE_ACTION.DisplayName,
                                    Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateImportTemplateAction(importConfig))); },
                                                                () => { return !Actions.Any(a => (a.ActionType == ERPActionType.AT_ImportConfigurationXsd) && (a.ActionParameter == importConfig.InternalName)); })
                                });
                            }
                        }
                    }

                    // The four scan entries are added only when the table has at least one scan
                    // profile. Each one is disabled while an action with its name exists.
                    if (Table.ScanProfiles.Any())

                    {
                        importItem.Items.Add(new BarItemSeparator());
                        importItem.Items.Add(new BarButtonItem()
                        {
                            Content = ViewActionHelper.SCAN_ACTION.DisplayName,
                            Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.SCAN_ACTION, true))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.SCAN_ACTION.ActionName); })
                        });

                        importItem.Items.Add(new BarButtonItem()
                        {
                            Content = ViewActionHelper.SCAN_PREPARE_ACTION.DisplayName,
                            Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.SCAN_PREPARE_ACTION, true))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.SCAN_PREPARE_ACTION.ActionName); })
                        });

                        importItem.Items.Add(new BarButtonItem()
                        {
                            Content = ViewActionHelper.DIRECT_SCAN_ACTION.DisplayName,
                            Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.DIRECT_SCAN_ACTION, true))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.DIRECT_SCAN_ACTION.ActionName); })
                        });

                        importItem.Items.Add(new BarButtonItem()
                        {
                            Content = ViewActionHelper.DIRECT_SCAN_EDIT_ACTION.DisplayName,
                            Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.DIRECT_SCAN_EDIT_ACTION, true))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.DIRECT_SCAN_EDIT_ACTION.ActionName); })
                        });


                    }

                    AddActionItems.Add(importItem);
                }


                // The export submenu is built in full mode whether or not the model is for a
                // dashboard.
                BarSubItem exportItem = new BarSubItem() { Content = tr._("Datensätze exportieren") };

                // In scheduler mode only configured exports can appear in the submenu.
                if( !m_IsScheduler )
                { 
                    exportItem.Items.Add(new BarButtonItem()
                    {
                        Content = ViewActionHelper.CSV_EXPORT_ACTION.DisplayName,
                        Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.CSV_EXPORT_ACTION, true))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.CSV_EXPORT_ACTION.ActionName); })
                    });

                    exportItem.Items.Add(new BarButtonItem()
                    {
                        Content = ViewActionHelper.EXCEL_EXPORT_ACTION.DisplayName,
                        Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.EXCEL_EXPORT_ACTION, true))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.EXCEL_EXPORT_ACTION.ActionName); })
                    });

                    exportItem.Items.Add(new BarButtonItem()
                    {
                        Content = ViewActionHelper.OPEN_IN_EXCEL_ACTION.DisplayName,
                        Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.OPEN_IN_EXCEL_ACTION, true))); }, () => { return !Actions.Any(a => a.Name == ViewActionHelper.OPEN_IN_EXCEL_ACTION.ActionName); })
                    });
                }

                if (Table.ExportConfigurations != null)
                {
                    foreach (MgmtExportConfiguration exportConfig in Table.ExportConfigurations)
                    {
                        // The can-execute check always returns true, so the same export
                        // configuration can be added any number of times.
                        exportItem.Items.Add(new BarButtonItem()
                        {
                            Content = exportConfig.DisplayName,
                            Command = new DelegateCommand(() => 
                            { 
                                // The export type is looked up only when the entry is clicked. The
                                // action is then created with the names of all current actions and
                                // the type's action name.
                                ExportTypeDefinition expTypeDef = ExportTypeDefinition.GetExportTypeDefinition(exportConfig.ExportTypeId);
                                PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateExportAction(
                                                                                    exportConfig, Actions.Select(a => a.Name).ToArray(), expTypeDef.ActionName
                                                                                  ))); 
                            },  () => { return true; })
                        });
                    }
                }

                // The submenu is added only if it got entries. For example, in scheduler mode with
                // no export configurations, no export submenu appears.
                if (exportItem.Items.Count > 0)
                {
                    AddActionItems.Add(exportItem);
                }
            }

            AddActionItems.Add(new BarItemSeparator());

            // Each NonMainRef field gets an entry in two submenus. The first creates ref actions
            // with the flag true and the second with false, matching how FillActions maps
            // AT_EditRef to true and AT_MainEditRef to false.
            if (Table.Fields.Count(a => a.Type == ERPDataType.NonMainRef) > 0)
            {
                ACreatedItem = new BarSubItem() { Content = tr._("Verknüpfen") };

                foreach (MgmtFieldWrapperBase mgmtFieldWrapperBase in Table.Fields.Where(a => a.Type == ERPDataType.NonMainRef))
                {
                    ACreatedItem.Items.Add(new BarButtonItem()
                    {
                        Content = mgmtFieldWrapperBase.DisplayName,
                        Command = new DelegateCommand(() => { PerformAddAction(new MgmtEditRefActionModel(this, ViewActionHelper.CreateRefAction(mgmtFieldWrapperBase, true), true)); })
                    });
                }

                AddActionItems.Add(ACreatedItem);

                ACreatedItem = new BarSubItem() { Content = tr._("Verknüpfen (Hauptdatensatz)") };

                foreach (MgmtFieldWrapperBase mgmtFieldWrapperBase in Table.Fields.Where(a => a.Type == ERPDataType.NonMainRef))
                {
                    ACreatedItem.Items.Add(new BarButtonItem()
                    {
                        Content = mgmtFieldWrapperBase.DisplayName,
                        Command = new DelegateCommand(() => { PerformAddAction(new MgmtEditRefActionModel(this, ViewActionHelper.CreateRefAction(mgmtFieldWrapperBase, false), false)); })
                    });
                }

                AddActionItems.Add(ACreatedItem);
            }

            // One entry per EntityGroup field. Each builds an external reference action for that
            // field.
            if (Table.Fields.Count(a => a.Type == ERPDataType.EntityGroup) > 0)
            {

                ACreatedItem = new BarSubItem() { Content = tr._("Anlegen in") };

                foreach (MgmtFieldWrapperBase mgmtFieldWrapperBase in Table.Fields.Where(a => a.Type == ERPDataType.EntityGroup))
                {
                    ACreatedItem.Items.Add(new BarButtonItem()
                    {
                        Content = mgmtFieldWrapperBase.DisplayName,
                        Command = new DelegateCommand(() => { PerformAddAction(new MgmtCreateExtRefActionModel(this, ViewActionHelper.CreateExtRefAction(mgmtFieldWrapperBase))); })
                    });
                }

                AddActionItems.Add(ACreatedItem);
            }

            AddActionItems.Add(new BarItemSeparator());

            // The group action goes through PerformAddAction. The exclusive action and the default
            // action, which uses SEPARATOR_ACTION, go through PerformDirectAddAction.
            AddActionItems.Add(new BarButtonItem() { Content = tr._("Gruppenaktion"), Command = new DelegateCommand(() => { PerformAddAction(new MgmtSpecialActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.GROUP_ACTION, true))); }) });
            AddActionItems.Add(new BarButtonItem() { Content = tr._("Exklusivaktion"), Command = new DelegateCommand(() => { PerformDirectAddAction(new MgmtSpecialActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.EXCLUSIVE_ACTION_ACTION, true))); }) });
            AddActionItems.Add(new BarButtonItem() { Content = tr._("Vorgabenaktion"), Command = new DelegateCommand(() => { PerformDirectAddAction(new MgmtSpecialActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.SEPARATOR_ACTION, true))); }) });
        }

        /// <summary>
        /// Rebuilds Actions from the view's stored actions. Reduced mode handles only a few action
        /// types. Full mode handles all known types, removes duplicate names and records stale or
        /// unknown entries.
        /// </summary>
        protected override void FillActions()
        {
            // Actions is cleared first, so repeated calls rebuild the list instead of appending to
            // it.
            Actions.Clear();

            // In reduced mode only the entries returned by GetAdditionalActions are used. Types
            // not listed here are dropped without being recorded, and duplicate names are not
            // checked.
            if (!FullMode)
            {

                // Each action has one ActionType, so the separate if checks add at most one model
                // per item.
                foreach (MgmtViewAction item in ViewActionHelper.GetAdditionalActions(View.Actions))
                {
                    if (item.ActionType == ERPActionType.AT_CreateExtRef)
                        Actions.Add(new MgmtCreateExtRefActionModel(this, item));


                    if (item.ActionType == ERPActionType.AT_EditRef)
                        Actions.Add(new MgmtEditRefActionModel(this, item, true));


                    if (item.ActionType == ERPActionType.AT_Insert)
                        Actions.Add(new MgmtDialogActionModel(this, item, m_createScanProfiles));

                    if (item.ActionType == ERPActionType.AT_Edit)
                        Actions.Add(new MgmtDialogActionModel(this, item, m_editScanProfiles));

                    if (item.ActionType == ERPActionType.AT_Delete || item.ActionType == ERPActionType.AT_InsertForce)
                        Actions.Add(new MgmtDialogActionModel(this, item));
                }
            }
            else
            {
                // In full mode every stored action ends in exactly one place: Actions,
                // m_forDeleteActions, m_ignoredActions, or nowhere. It ends nowhere when it is a
                // duplicate name or a scan action in scheduler mode.
                foreach (MgmtViewAction viewAction in View.Actions)
                {
                    // The first action with a given name wins. For example, if two stored actions
                    // share a name, only the first gets a model, and the second is neither deleted
                    // nor ignored.
                    if (Actions.Any(a => a.Name == viewAction.ActionName))
                    {
                        continue;
                    }

                    if (viewAction.ActionType == ERPActionType.AT_CreateExtRef)
                    {
                        Actions.Add(new MgmtCreateExtRefActionModel(this, viewAction));
                        continue;
                    }

                    // AT_EditRef and AT_MainEditRef differ only in the flag passed to
                    // MgmtEditRefActionModel: true and false.
                    if (viewAction.ActionType == ERPActionType.AT_EditRef)
                    {
                        Actions.Add(new MgmtEditRefActionModel(this, viewAction, true));
                        continue;
                    }
                    if (viewAction.ActionType == ERPActionType.AT_MainEditRef)
                    {
                        Actions.Add(new MgmtEditRefActionModel(this, viewAction, false));
                        continue;
                    }

                    // AT_New is treated like AT_Insert and gets the create scan profiles.
                    if (viewAction.ActionType == ERPActionType.AT_Insert || viewAction.ActionType == ERPActionType.AT_New)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, viewAction, m_createScanProfiles));
                        continue;
                    }

                    if (viewAction.ActionType == ERPActionType.AT_Edit)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, viewAction, m_editScanProfiles));
                        continue;
                    }

                    // AT_Update and AT_ClearDatabase are handled only in full mode. Reduced mode
                    // drops them.
                    if (viewAction.ActionType == ERPActionType.AT_Delete || viewAction.ActionType == ERPActionType.AT_Update || viewAction.ActionType == ERPActionType.AT_InsertForce || viewAction.ActionType == ERPActionType.AT_ClearDatabase)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, viewAction));
                        continue;
                    }

                    // Import actions are matched by name for the built-in XML import. All other
                    // import actions are matched by their parameter against the InternalName of
                    // the table's import configurations.
                    if (viewAction.ActionType == ERPActionType.AT_Import)
                    {
                        if (viewAction.ActionName == ViewActionHelper.XML_IMPORT_ACTION.ActionName)
                        {
                            Actions.Add(new MgmtDialogActionModel(this, viewAction));
                            continue;
                        }
                        else if ((viewAction.ActionParameter != null) && (Table.ImportConfigurations?.Any(obj => obj.InternalName == viewAction.ActionParameter) == true))
                        {
                            Actions.Add(new MgmtDialogActionModel(this, viewAction));
                            continue;
                        }
                        else
                        {
                            // For example, once a configuration is removed from the table, a
                            // stored import action still carrying its InternalName lands here and
                            // is marked for deletion.
                            m_forDeleteActions.Add(viewAction);
                            continue;
                        }
                    }

                    if (viewAction.ActionType == ERPActionType.AT_ImportConfigurationXsd)
                    {
                        // Template actions follow the same InternalName rule as configured imports
                        // but have no built-in exception.
                        if ((viewAction.ActionParameter != null) && (Table.ImportConfigurations?.Any(obj => obj.InternalName == viewAction.ActionParameter) == true))
                        {
                            Actions.Add(new MgmtDialogActionModel(this, viewAction));
                            continue;
                        }
                        else
                        {
                            m_forDeleteActions.Add(viewAction);
                            continue;
                        }
                    }

                    // In scheduler mode stored AT_Scan actions are skipped. They are added neither
                    // to Actions nor to the delete or ignored lists.
                    if (viewAction.ActionType == ERPActionType.AT_Scan)
                    {
                        if (!m_IsScheduler)
                        {
                            Actions.Add(new MgmtDialogActionModel(this, viewAction));
                        }
                        continue;
                    }

                    if (viewAction.ActionType == ERPActionType.AT_AnalyzeData)
                    {
                        // An empty parameter means the action creates a new analysis view and gets
                        // the default caption.
                        if (string.IsNullOrEmpty(viewAction.ActionParameter))
                        {
                            Actions.Add(new MgmtDialogActionModel(this, viewAction, null, tr._("Neue Auswertungs-Ansicht")));
                        }
                        else
                        {
                            var pivotModel = Parent as MgmtEditViewModel;
                            // The caption is the name of the pivot view whose Id matches the
                            // parameter. If Parent is not an MgmtEditViewModel or no view matches,
                            // the raw parameter is used instead; a stored parameter abc with no
                            // matching view is shown as abc.
                            string viewName = pivotModel?.PivotViewsModel?.Views?.FirstOrDefault(a => a.Id == viewAction.ActionParameter)?.Name ?? viewAction.ActionParameter;

                            Actions.Add(new MgmtDialogActionModel(this, viewAction, null, viewName));
                        }

                        continue;
                    }

                    // The four single-file XML send and get types get dialog models. The
                    // collection and privilege types below get special action models.
                    if (viewAction.ActionType == ERPActionType.AT_SendXmlFile)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, viewAction));
                        continue;
                    }
                    if (viewAction.ActionType == ERPActionType.AT_SendXmlFileDistribution)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, viewAction));
                        continue;
                    }
                    if (viewAction.ActionType == ERPActionType.AT_GetXmlFileDistribution)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, viewAction));
                        continue;
                    }
                    if (viewAction.ActionType == ERPActionType.AT_GetXmlFile)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, viewAction));
                        continue;
                    }
                    if (viewAction.ActionType == ERPActionType.AT_SendXmlFileCollection)
                    {
                        Actions.Add(new MgmtSpecialActionModel(this, viewAction));
                        continue;
                    }
                    if (viewAction.ActionType == ERPActionType.AT_GetXmlFileCollection)
                    {
                        Actions.Add(new MgmtSpecialActionModel(this, viewAction));
                        continue;
                    }
                    if (viewAction.ActionType == ERPActionType.AT_ModifyPrivilegeXmlFile)
                    {
                        Actions.Add(new MgmtSpecialActionModel(this, viewAction));
                        continue;
                    }

                    // Export actions are kept when their ExportType equals the InternalName of one
                    // of the table's export configurations. Otherwise they are marked for
                    // deletion, including when the table has no export configurations.
                    if (viewAction.ActionType == ERPActionType.AT_Export)
                    {
                        if (Table.ExportConfigurations?.Any(obj => obj.InternalName == viewAction.ExportType) == true)
                        {
                            Actions.Add(new MgmtDialogActionModel(this, viewAction));
                        }
                        else
                        {
                            m_forDeleteActions.Add(viewAction);
                        }
                        continue;
                    }

                    // Any type not handled above reaches this line and is recorded as ignored
                    // instead of getting a model.
                    m_ignoredActions.Add(viewAction);
                }
            }
        }
    }
}
