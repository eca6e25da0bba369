/*
 * Builds the table view's toolbar from its configured view actions. Most action types yield two
 * entries: a DelegateToolbarAction appended to m_toolbarActionsMainWindow, and a ToolbarItemModel
 * handed with the action to AddToolbarItem for grouping in exclusiveTypes. A dashboard view gets a
 * single edit-dashboard entry instead of the configured actions. Once every action is seen, each
 * group is turned into entries of m_toolbarActions according to its stored action type, a
 * separator follows, and the analyse view list is refreshed. The Do/Can helpers at the end send
 * the dialog-style action types into DoEditDialogAsync and CanEditDialog.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.Reporting;
using DevExpress.Mvvm;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
    {
        #region Helpers

        /// <summary>
        /// Fills both toolbar collections in one pass over UnfilteredViewActions and only appends
        /// to them, so entries appear in the order of the configured actions. The main-window list
        /// and the grouped toolbar list are filled side by side.
        /// </summary>
        private void UpdateToolbarActions()
        {
            List<ToolbarItemModel> runtime = new List<ToolbarItemModel>();
            List<ToolbarItemModel> analyse = new List<ToolbarItemModel>();
            // One tuple per group: a string, the action type that decides below how the group is
            // rendered, and the group's items in the order they were added.
            List<Tuple<string, ERPActionType, List<ToolbarItemModel>>> exclusiveTypes = new List<Tuple<string, ERPActionType, List<ToolbarItemModel>>>();

            // A dashboard view ignores the configured actions and offers only the edit-dashboard
            // action, as the default entry of the EditActions section.
            if (IsDashboardView)
            {
                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(tr._(K.K3529), () =>
                {
                    DoEditDialogAsync(ViewActionHelper.GetEditDashboardAction(), SelectedEntities.ToArray());
                }, () => CanEditDialog(ViewActionHelper.GetEditDashboardAction(), SelectedEntities.ToArray())) { IsDefault = true, Type = ToolbarEntryType.EditActions });

                // The dashboard group is built here directly rather than through AddToolbarItem.
                // With its single item it falls into the one-item branch of the rendering loop and
                // is shown as that item itself.
                var editDashboardToolbarItem = new Tuple<string, ERPActionType, List<ToolbarItemModel>>(string.Empty, ERPActionType.EDIT_OR_SHOW, new List<ToolbarItemModel>());
                editDashboardToolbarItem.Item3.Add(new ToolbarItemModel
                {
                    Name = tr._(K.K3529),
                    IconName = FileImageName.Images_ImportFile_16x16_png,
                    Command = new DelegateCommand(() =>
                    {
                        DoEditDialogAsync(ViewActionHelper.GetEditDashboardAction(), SelectedEntities.ToArray());
                    },
                     () => CanEditDialog(ViewActionHelper.GetEditDashboardAction(), SelectedEntities.ToArray()))
                });
                exclusiveTypes.Add(editDashboardToolbarItem);
            }
            else
            {
                // Each lambda below captures viewAction. Since C# 5 the foreach variable is fresh
                // per iteration, so every entry keeps its own action rather than the last one of
                // the loop.
                foreach (ERPViewAction viewAction in this.UnfilteredViewActions.ViewActions)
                {
                    if (!viewAction.ShowInToolbar)
                    {
                        // on this level (model), don't show in toolbar.
                        continue;
                    }

                    // The ?. yields null when GetScanProfiles returns null, and GetValueOrDefault
                    // turns that null into false. A view without scan profiles therefore gets no
                    // print entries.
                    bool hasScanProfiles = (ViewActionHelper.GetScanProfiles(this.UnfilteredViewActions)?.Any()).GetValueOrDefault();

                    // Types without a case here, such as the barcode add/delete and analyse types
                    // handled after this switch, add nothing in this switch.
                    switch (viewAction.ActionType)
                    {
                        // Free commands go non-default into the Actions section. SelectedEntities
                        // is copied to an array when the entry is clicked or queried, not when the
                        // toolbar is built, so target and enabled state follow the current
                        // selection.
                        case ERPActionType.NORMAL_ACTION:
                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                            {
                                DoFreeCommand(viewAction, SelectedEntities.ToArray());
                            }, () => CanDoFreeCommand(viewAction, SelectedEntities.ToArray()))
                            {
                                IsDefault = false,
                                Type = ToolbarEntryType.Actions
                            });
                            // Every case passes the group list, the action and its item to
                            // AddToolbarItem, which collects the item into exclusiveTypes.
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel { Name = viewAction.DisplayName, IconName = viewAction.IconName,
                                Command = new DelegateCommand(() =>
                                {
                                    DoFreeCommand(viewAction, SelectedEntities.ToArray());
                                },
                                () => CanDoFreeCommand(viewAction, SelectedEntities.ToArray())) });
                            break;
                        // Both create/edit spellings take the same path. DoFreeDialog and
                        // CanDoFreeDialog forward to the record dialog helpers at the end of this
                        // file.
                        case ERPActionType.EDIT_OR_CREATE:
                        case ERPActionType.CREATE_OR_EDIT:

                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                            {
                                DoFreeDialog(viewAction, SelectedEntities.ToArray());
                            }, () => CanDoFreeDialog(viewAction, SelectedEntities.ToArray()))
                            {
                                IsDefault = false,
                                Type = ToolbarEntryType.Actions
                            });
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel { Name = viewAction.DisplayName, IconName = viewAction.IconName,
                                Command = new DelegateCommand(() =>
                                {
                                    DoFreeDialog(viewAction, SelectedEntities.ToArray());
                                },
                                () => CanDoFreeDialog(viewAction, SelectedEntities.ToArray()))});
                            break;

                        // Both request types share that dialog path as well, through DoFreeRequest
                        // and CanDoFreeRequest.
                        case ERPActionType.REQUEST:
                        case ERPActionType.REQUEST_EDIT_OR_CREATE:

                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                            {
                                DoFreeRequest(viewAction, SelectedEntities.ToArray());
                            }, () => CanDoFreeRequest(viewAction, SelectedEntities.ToArray())) { IsDefault = false, Type = ToolbarEntryType.Actions });
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                            {
                                Name = viewAction.DisplayName,
                                IconName = viewAction.IconName,
                                Command = new DelegateCommand(
                                () =>
                                {
                                    DoFreeRequest(viewAction, SelectedEntities.ToArray());
                                }, () => CanDoFreeRequest(viewAction, SelectedEntities.ToArray()))
                            });
                            break;

                        // Edit actions go to the EditActions section. They call DoEditDialogAsync
                        // with the configured action directly, without the GetActiveViewAction
                        // step that DoFreeCommand adds.
                        case ERPActionType.EDIT_OR_SHOW:
                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                            {
                                DoEditDialogAsync(viewAction, SelectedEntities.ToArray());
                            }, () => CanEditDialog(viewAction, SelectedEntities.ToArray())) { IsDefault = false, Type = ToolbarEntryType.EditActions });
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                            {
                                Name = viewAction.DisplayName,
                                IconName = viewAction.IconName,
                                Command = new DelegateCommand(
                                () =>
                                {
                                    DoEditDialogAsync(viewAction, SelectedEntities.ToArray());
                                }, () => CanEditDialog(viewAction, SelectedEntities.ToArray()))
                            });
                            break;

                        // CreateAndEdit ignores the selection. It passes no entities, so both the
                        // dialog and its check see an empty entity array.
                        case ERPActionType.CREATE_AND_EDIT:
                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                            {
                                CreateAndEdit(viewAction);
                            }, () => CanCreateAndEdit(viewAction)) { IsDefault = false, Type = ToolbarEntryType.Actions });
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                            {
                                Name = viewAction.DisplayName,
                                IconName = viewAction.IconName,
                                Command = new DelegateCommand(
                                () =>
                                {
                                    CreateAndEdit(viewAction);

                                }, () => CanCreateAndEdit(viewAction))
                            });
                            break;

                        // View actions land in the ViewActions section of the main window and also
                        // end in the record dialog path.
                        case ERPActionType.VIEW:
                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                            {
                                DoFreeView(viewAction, SelectedEntities.ToArray());
                            }, () => CanDoFreeView(viewAction, SelectedEntities.ToArray())) { IsDefault = false, Type = ToolbarEntryType.ViewActions });
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                            {
                                Name = viewAction.DisplayName,
                                IconName = viewAction.IconName,
                                Command = new DelegateCommand(
                                () =>
                                {
                                    DoFreeView(viewAction, SelectedEntities.ToArray());

                                }, () => CanDoFreeView(viewAction, SelectedEntities.ToArray()))
                            });
                            break;

                        // Delete passes only the selection and uses the DeleteActions section; the
                        // configured action supplies just the label and icon.
                        case ERPActionType.DELETE:
                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, delegate
                            {
                                DoDelete(SelectedEntities.ToArray());
                            },
                            () => CanDelete(SelectedEntities.ToArray())) { IsDefault = false, Type = ToolbarEntryType.DeleteActions });
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                            {
                                Name = viewAction.DisplayName,
                                IconName = viewAction.IconName,
                                Command = new DelegateCommand(() =>
                                {
                                    DoDelete(SelectedEntities.ToArray());
                                }, () => CanDelete(SelectedEntities.ToArray()))
                            });
                            break;

                        // Destroy mirrors delete, through DoDestroy and CanDestroy, in the same
                        // DeleteActions section.
                        case ERPActionType.DESTROY:
                            m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, delegate
                            {
                                DoDestroy(SelectedEntities.ToArray());
                            },
                            () => CanDestroy(SelectedEntities.ToArray())) { IsDefault = false, Type = ToolbarEntryType.DeleteActions });
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                            {
                                Name = viewAction.DisplayName,
                                IconName = viewAction.IconName,
                                Command = new DelegateCommand(() =>
                                {
                                    DoDestroy(SelectedEntities.ToArray());
                                }, () => CanDestroy(SelectedEntities.ToArray()))
                            });
                            break;

                        // A MENU action gets no main-window entry and no command. Its item only
                        // heads a group, which the rendering loop below turns into a drop-down or
                        // leaves out.
                        case ERPActionType.MENU:
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel { Name = viewAction.DisplayName, IconName = viewAction.IconName });
                            break;

                        // IMPORTFEEDBACK also yields a commandless item; its group becomes an
                        // ExclusiveActionToolbarItemModel in the rendering loop.
                        case ERPActionType.IMPORTFEEDBACK:
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel { Name = viewAction.DisplayName, IconName = viewAction.IconName });
                            break;

                        // A separator takes the fixed K.K3369 name instead of the action's display
                        // name and gets no main-window entry.
                        case ERPActionType.SEPARATOR:
                            AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel { Name = K.K3369, IsSeparator = true });
                            break;

                        // Import actions take the first of three branches that matches: the mail
                        // import action, a file import when ActionParameter is "file" or null, or
                        // a typed import found in View.ImportConfig. An import action matching
                        // none of them adds nothing.
                        case ERPActionType.IMPORT:
                            if (ViewActionHelper.GetMailImportAction(UnfilteredViewActions) == viewAction)
                            {
                                // One entry per IMAP import configuration, named after the config
                                // but with the action's icon. A config is offered only when
                                // default create and edit entity refs both exist and its Views
                                // contains m_path in lower case; a path of Orders is looked up as
                                // orders.
                                foreach (var config in IMAP_Import.ImapHelper.ImportConfiguration)
                                {
                                    if (ViewActionHelper.GetDefaultCreateEntityRef(UnfilteredViewActions, Addon).HasValue &&
                                        ViewActionHelper.GetDefaultEditEntityRef(UnfilteredViewActions, Addon).HasValue &&
                                        config.Views.Contains(m_path.ToLower()))
                                    {
                                        // Import entries pass no can-execute delegate, so the
                                        // selection does not affect them.
                                        m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(config.Name, () =>
                                        {
                                            DoImapImport(config);
                                        })
                                        { IsDefault = true, Type = ToolbarEntryType.Import });

                                        // This DelegateCommand has no can-execute delegate, so
                                        // DevExpress treats it as always executable.
                                        AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                        {
                                            Name = config.Name,
                                            IconName = viewAction.IconName,
                                            Command = new DelegateCommand(
                                            () =>
                                            {
                                                DoImapImport(config);
                                            })
                                        });
                                    }
                                }
                            }
                            else if (viewAction.ActionParameter == "file" || viewAction.ActionParameter == null)
                            {
                                // The file import is a default main-window entry, unlike the typed
                                // import below, which is non-default.
                                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                                {
                                    DoImport(viewAction);
                                })
                                { IsDefault = true, Type = ToolbarEntryType.Import });
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        DoImport(viewAction);
                                    })
                                });
                            }
                            else if (View.ImportConfig != null && View.ImportConfig.Any(x => x.Type == viewAction.ActionParameter))
                            {
                                // A typed import is offered only when View.ImportConfig has an
                                // entry whose Type equals ActionParameter exactly; string == in C#
                                // is an ordinal, case-sensitive compare.
                                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                                {
                                    DoImport(viewAction);
                                })
                                { IsDefault = false, Type = ToolbarEntryType.Import });
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        DoImport(viewAction);
                                    })
                                });
                            }
                            break;
                        case ERPActionType.SCANIMPORT:
                            // Scan import needs the same matching import configuration as a typed
                            // import and then runs ScanImport.
                            if (View.ImportConfig != null && View.ImportConfig.Any(x => x.Type == viewAction.ActionParameter))
                            {
                                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                                    {
                                        ScanImport(viewAction);
                                    })
                                { IsDefault = false, Type = ToolbarEntryType.Import });
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(() =>
                                    {
                                        ScanImport(viewAction);
                                    })
                                });
                            }
                            break;
                        case ERPActionType.PRINT:
                            // PRINT and BARCODE_PRINT both call PrintBarcodes and appear only when
                            // the view has scan profiles. PRINT has no can-execute check, while
                            // BARCODE_PRINT asks CanPrintBarcodes for both of its entries.
                            if (hasScanProfiles)
                            {
                                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () =>
                                {
                                    PrintBarcodes(viewAction);
                                })
                                { IsDefault = true, Type = ToolbarEntryType.Import, });
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        PrintBarcodes(viewAction);
                                    })
                                });
                            }
                            break;
                        case ERPActionType.BARCODE_PRINT:
                            if (hasScanProfiles)
                            {
                                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () => PrintBarcodes(viewAction), CanPrintBarcodes) { IsDefault = true, Type = ToolbarEntryType.Import });
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        PrintBarcodes(viewAction);
                                    }, CanPrintBarcodes)
                                });
                            }
                            break;
                        case ERPActionType.EXPORT:
                            // Export actions are recognised by ActionName against the three fixed
                            // export actions of ViewActionHelper. They yield only a grouped
                            // toolbar item, never a main-window entry. An export action matching
                            // none of them, or whose support flag is false, adds nothing.
                            if (viewAction.ActionName == ViewActionHelper.CSV_EXPORT_ACTION.ActionName)
                            {
                                if (this.IsCSVExportSupported)
                                {
                                    AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                    {
                                        Name = viewAction.DisplayName,
                                        IconName = viewAction.IconName,
                                        Command = new DelegateCommand(
                                        () =>
                                        {
                                            ExportViewData(ViewExportType.CSV, true, false);
                                        })
                                    });
                                }
                            }
                            else if (viewAction.ActionName == ViewActionHelper.EXCEL_EXPORT_ACTION.ActionName)
                            {
                                if (this.IsExcelExportSupported)
                                {
                                    AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                    {
                                        Name = viewAction.DisplayName,
                                        IconName = viewAction.IconName,
                                        Command = new DelegateCommand(
                                        () =>
                                        {
                                            ExportViewData(ViewExportType.XLSX, true, false);
                                        })
                                    });
                                }
                            }
                            else if (viewAction.ActionName == ViewActionHelper.OPEN_IN_EXCEL_ACTION.ActionName && this.SchedulerInformation == null)
                            {
                                // Open in Excel is offered only when SchedulerInformation is null.
                                // It exports XLSX with the two flags reversed compared to the
                                // Excel export above.
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        ExportViewData(ViewExportType.XLSX, false, true);
                                    })
                                });
                            }
                            break;
                        case ERPActionType.EXPORT_MODULE:
                            // A module export needs both a known export type definition and
                            // support for that type id from the ERP connection. It is added only
                            // to the grouped toolbar.
                            if (ExportTypeDefinition.GetExportTypeDefinition(viewAction.ExportConfig.ExportTypeId) != null &&
                                this.Addon.ERPConnection.IsExportModuleSupported(viewAction.ExportConfig.ExportTypeId))
                            {
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        ExecuteExportModule(viewAction);
                                    },
                                    () => CanExecuteExportModule(viewAction))
                                });
                            }
                            break;
                    }

                    // Barcode add and delete are handled in a second switch over the same action
                    // type. They need scan profiles, computed here with an explicit null check
                    // that gives the same result as hasScanProfiles.
                    var scanProfiles = ViewActionHelper.GetScanProfiles(this.UnfilteredViewActions);
                    bool hasScanProfiles2 = (scanProfiles != null && scanProfiles.Any());

                    switch (viewAction.ActionType)
                    {
                        case ERPActionType.BARCODE_ADD:
                            if (hasScanProfiles2)
                            {
                                // Both barcode entries call ExecuteAction with the action name and
                                // pass null as the can-execute delegate. Add lands in the Import
                                // section, delete in EditActions.
                                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () => ExecuteAction(viewAction.ActionName, true, null, null), null) { IsDefault = true, Type = ToolbarEntryType.Import });
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        ExecuteAction(viewAction.ActionName, true, null, null);
                                    })
                                });
                            }
                            break;
                        case ERPActionType.BARCODE_DELETE:
                            if (hasScanProfiles2)
                            {
                                m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () => ExecuteAction(viewAction.ActionName, true, null, null), null) { IsDefault = true, Type = ToolbarEntryType.EditActions });
                                AddToolbarItem(exclusiveTypes, viewAction, new ToolbarItemModel
                                {
                                    Name = viewAction.DisplayName,
                                    IconName = viewAction.IconName,
                                    Command = new DelegateCommand(
                                    () =>
                                    {
                                        ExecuteAction(viewAction.ActionName, true, null, null);
                                    })
                                });
                            }
                            break;
                    }

                    // Analyse actions are checked after both switches. ShowAnalyzeWindow and its
                    // check receive ActionParameter, and the main-window entry is a default one in
                    // the DefaultActions section.
                    if (viewAction.ActionType == ERPActionType.ANALYSE)
                    {
                        m_toolbarActionsMainWindow.Add(new DelegateToolbarAction(viewAction.DisplayName, () => ShowAnalyzeWindow(viewAction.ActionParameter), () => CanShowAnalyzeWindow(viewAction.ActionParameter)) { IsDefault = true, Type = ToolbarEntryType.DefaultActions });
                        var menuItem = new ToolbarItemModel
                        {
                            Name = viewAction.DisplayName,
                            IconName = viewAction.IconName,
                            Command = new DelegateCommand(
                            () =>
                            {
                                ShowAnalyzeWindow(viewAction.ActionParameter);
                            }, () => CanShowAnalyzeWindow(viewAction.ActionParameter))
                        };
                        AddToolbarItem(exclusiveTypes, viewAction, menuItem);
                        // Only analyse actions without a parameter join m_analyseToolbarActions.
                        // The same menuItem instance is shared with the toolbar group, so a change
                        // to it shows in both places.
                        if (string.IsNullOrEmpty(viewAction.ActionParameter))
                        {
                            m_analyseToolbarActions.Add(menuItem);
                        }
                    }
                }
            }

            // Each collected group becomes toolbar entries according to the action type stored
            // with it. Groups are rendered in the order they were first created.
            foreach (var exclusiveType in exclusiveTypes)
            {
                if (exclusiveType.Item2 == ERPActionType.IMPORTFEEDBACK)
                {
                    // The group's first item is the visible entry, and the remaining items become
                    // its alternatives in the ExclusiveActionToolbarItemModel.
                    m_toolbarActions.Add(new ExclusiveActionToolbarItemModel(exclusiveType.Item3[0], exclusiveType.Item3.Skip(1).ToArray()));
                }
                else if (exclusiveType.Item2 == ERPActionType.MENU)
                {
                    // For a MENU group the first item is the menu head. With exactly one more
                    // item, that item is shown alone and the head is left out. With more, [head,
                    // A, B] shows the head with A and B as sub items. A head with no items adds
                    // nothing.
                    if (exclusiveType.Item3.Count == 2)
                    {
                        m_toolbarActions.Add(exclusiveType.Item3[1]);
                    }
                    else if (exclusiveType.Item3.Count > 2)
                    {
                        exclusiveType.Item3[0].SubItems = exclusiveType.Item3.Skip(1).ToArray();
                        m_toolbarActions.Add(exclusiveType.Item3[0]);
                    }
                }
                else if (exclusiveType.Item3.Count == 1)
                {
                    // Any other single-item group, such as the dashboard group, is shown as that
                    // item itself.
                    m_toolbarActions.Add(exclusiveType.Item3[0]);
                }
                else
                {
                    // A group of three actions becomes a new entry that copies the first item's
                    // name, icon and command and lists all three items, the first included, as sub
                    // items. Clicking the entry itself therefore runs the first action.
                    m_toolbarActions.Add(new ToolbarItemModel {
                        Name = exclusiveType.Item3[0].Name,
                        IconName = exclusiveType.Item3[0].IconName,
                        Command = exclusiveType.Item3[0].Command,
                        SubItems = exclusiveType.Item3.ToArray()
                    });
                }
            }

            // The separator starts hidden and is made visible only when an entry is added after
            // it. With nothing to follow, it stays in the list but unseen.
            var seperatorItem = new ToolbarItemModel { Name = K.K3369, IsSeparator = true, IsVisible = false };
            m_toolbarActions.Add(seperatorItem);

            if (analyse.Count == 1)
            {
                seperatorItem.IsVisible = true;
                m_toolbarActions.Add(analyse[0]);
            }
            else if (analyse.Count > 1)
            {
                seperatorItem.IsVisible = true;
                m_toolbarActions.Add(new ToolbarItemModel
                {
                    Name = tr._(K.K2515),
                    IconName = FileImageName.Images_Chart_16x16_png,
                    SubItems = analyse.ToArray()
                });
            }

            if (runtime.Count == 1)
            {
                seperatorItem.IsVisible = true;
                m_toolbarActions.Add(runtime[0]);
            }
            else if (runtime.Count > 1)
            {
                seperatorItem.IsVisible = true;
                m_toolbarActions.Add(new ToolbarItemModel
                {
                    Name = tr._(K.K2536),
                    IconName = FileImageName.Images_AlignTextLeftJustified_16x16_png,
                    SubItems = runtime.ToArray()
                });
            }

            // UpdateAnalyseViewList runs last, after the loop above has filled
            // m_analyseToolbarActions.
            UpdateAnalyseViewList();
        }

        // The configured actions of the toolbar run as the context menu runs its dialog actions: through the record
        // dialog of the action (its dialog action first, then the dialog where the action shows one).
        private void DoFreeCommand(ERPViewAction action, params ERPViewEntity[] entities) => DoEditDialogAsync(GetActiveViewAction(action), entities);
        /// <summary>
        /// The enabled state is checked with the action as passed, while DoFreeCommand runs
        /// whatever GetActiveViewAction(action) returns. A NORMAL_ACTION button is thus enabled by
        /// CanEditDialog(action) but opens the dialog of the returned action.
        /// </summary>
        private bool CanDoFreeCommand(ERPViewAction action, params ERPViewEntity[] entities) => CanEditDialog(action, entities);
        /// <summary>
        /// The dialog, request and view variants all forward to DoFreeCommand and CanEditDialog.
        /// These action types differ only in their toolbar section, not in what runs.
        /// </summary>
        private void DoFreeDialog(ERPViewAction action, params ERPViewEntity[] entities) => DoFreeCommand(action, entities);
        private bool CanDoFreeDialog(ERPViewAction action, params ERPViewEntity[] entities) => CanEditDialog(action, entities);
        private void DoFreeRequest(ERPViewAction action, params ERPViewEntity[] entities) => DoFreeCommand(action, entities);
        private bool CanDoFreeRequest(ERPViewAction action, params ERPViewEntity[] entities) => CanEditDialog(action, entities);
        private void DoFreeView(ERPViewAction action, params ERPViewEntity[] entities) => DoFreeCommand(action, entities);
        private bool CanDoFreeView(ERPViewAction action, params ERPViewEntity[] entities) => CanEditDialog(action, entities);
        /// <summary>
        /// CreateAndEdit passes no entities, so params supplies an empty array rather than null,
        /// and CanCreateAndEdit checks with the same empty array.
        /// </summary>
        private void CreateAndEdit(ERPViewAction action) => DoFreeCommand(action);
        private bool CanCreateAndEdit(ERPViewAction action) => CanEditDialog(action);

        // A module export of the toolbar runs as the context menu's export entry.
        private void ExecuteExportModule(ERPViewAction action) => new ExportContextMenuAction(action, this, null).Command.Execute(null);
        /// <summary>
        /// Each check and each run builds a fresh ExportContextMenuAction with a null third
        /// argument and uses only its Command. Nothing is kept between calls on this side, so each
        /// CanExecute reflects the state at that moment.
        /// </summary>
        private bool CanExecuteExportModule(ERPViewAction action) => new ExportContextMenuAction(action, this, null).Command.CanExecute(null);


        #endregion
    }
}
