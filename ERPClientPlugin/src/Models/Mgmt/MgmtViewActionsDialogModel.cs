/*
 * Builds the list of configured actions and the menu of actions that can be added for a management
 * view shown as a dialog, by overriding hooks of MgmtViewActionsModelBase. FillActions turns each
 * action the view already has into a model chosen by its ActionType and puts some types into
 * m_ignoredActions. FillAddActions builds bar items whose commands wrap a newly created action in
 * a model and hand it to PerformAddAction. The m_forExtRef flag widens both methods: more action
 * types are kept, and the menu gains scan, select, remove, file and export entries. Several
 * commands can run only while Actions holds no action of the same kind.
 */
using System;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    internal class MgmtViewActionsDialogModel : MgmtViewActionsModelBase
    {
        /// <summary>
        /// Set once in the constructor. When false, Delete, Scan, Select, RemoveRef, ScanImportMail
        /// and DesktopSearch actions are ignored in full mode, and their menu entries are not
        /// built.
        /// </summary>
        private readonly bool m_forExtRef;

        public MgmtViewActionsDialogModel(MgmtEditViewModelBase parent, MgmtView view, MgmtTableWrapperBase table,
            bool forExtRef) : base(parent, view, table, true)
        {
            // The flag is assigned before Init runs, so any override that Init reaches already
            // sees the real value and not the default false.
            m_forExtRef = forExtRef;
            Init();
        }

        protected override void FillAddActions()
        {
            // The four basic entries are added whatever m_forExtRef is. They pass false as
            // CreateAction's second argument, while the ref-only entries below pass true. They
            // have no CanExecute, so each can be added more than once.
            AddActionItems.Add(new BarButtonItem
            {
                Content = tr._("Create"),
                Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.CREATE_ACTION, false))); })
            });
            AddActionItems.Add(new BarButtonItem
            {
                Content = tr._("Edit"),
                Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.EDIT_ACTION, false))); })
            });
            AddActionItems.Add(new BarButtonItem
            {
                Content = tr._("Display"),
                Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.VIEW_ACTION, false))); })
            });
            AddActionItems.Add(new BarButtonItem
            {
                Content = tr._("Clone"),
                Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateAction(ViewActionHelper.CLONE_ACTION, false))); })
            });
            if (m_forExtRef)
            {
                // This command is disabled while Actions already holds a ScanImportMail action,
                // which limits this menu to adding one such action.
                AddActionItems.Add(new BarButtonItem
                {
                    Content = tr._("Create from Browser"),
                    Command = new DelegateCommand(() =>
                        {
                            PerformAddAction(new MgmtDialogActionModel(this,
                                ViewActionHelper.CreateAction(ViewActionHelper.DIRECT_SCAN_ACTION, true)));
                        },
                        () => !Actions.Any(a => a.ActionType == ERPActionType.ScanImportMail))
                });
                // Like the entries after it, this one is disabled while an action of its own type
                // (Select here) is present.
                AddActionItems.Add(new BarButtonItem
                {
                    Content = tr._("Select"),
                    Command = new DelegateCommand(() =>
                        {
                            PerformAddAction(new MgmtDialogActionModel(this,
                                ViewActionHelper.CreateAction(ViewActionHelper.SELECT_ACTION, true)));
                        },
                        () => !Actions.Any(a => a.ActionType == ERPActionType.Select))
                });
                AddActionItems.Add(new BarButtonItem
                {
                    Content = tr._("Remove"),
                    Command = new DelegateCommand(() =>
                        {
                            PerformAddAction(new MgmtDialogActionModel(this,
                                ViewActionHelper.CreateAction(ViewActionHelper.DELETE_ACTION, true)));
                        },
                        () => !Actions.Any(a => a.ActionType == ERPActionType.Delete))
                });
                AddActionItems.Add(new BarButtonItem
                {
                    Content = tr._("Reset file link"),
                    Command = new DelegateCommand(() =>
                        {
                            PerformAddAction(new MgmtDialogActionModel(this,
                                ViewActionHelper.CreateAction(ViewActionHelper.REMOVE_REF_ACTION, true)));
                        },
                        () => !Actions.Any(a => a.ActionType == ERPActionType.RemoveRef))
                });

                // The "Create from file" submenu appears only if the table has at least one Mail
                // field, and it gets one entry per such field. Each lambda captures the field of
                // its own iteration, because a foreach variable is fresh on each pass.
                if (Table.Fields.Count(f => f.Type == ERPDataType.Mail) > 0)
                {
                    var subItem1 = new BarSubItem
                    {
                        Content = tr._("Create from file")
                    };
                    foreach (var field in Table.Fields.Where(a => a.Type == ERPDataType.Mail))
                    {
                        subItem1.Items.Add(new BarButtonItem
                        {
                            Content = field.DisplayName,
                            Command = new DelegateCommand(() =>
                            {
                                PerformAddAction(new MgmtDialogActionModel(this, ViewActionHelper.CreateSelectFileAndCreateAction(field)));
                            })
                        });
                    }

                    AddActionItems.Add(subItem1);
                }

                // The export submenu is filled first and attached only if it turns out to have
                // entries.
                var subItem2 = new BarSubItem
                {
                    Content = tr._("Print and Export Actions")
                };
                // A configuration whose ExportTypeId yields no definition is skipped silently. For
                // example, three configurations with one unknown type give two entries.
                if (Table.ExportConfigurations != null)
                {
                    foreach (var mgmtExportConfiguration in Table.ExportConfigurations)
                    {
                        var exportTypeDefinition =
                            ExportTypeDefinition.GetExportTypeDefinition(mgmtExportConfiguration.ExportTypeId);
                        if (exportTypeDefinition != null)
                        {
                            // The action is created once, while the menu is being built, from the
                            // action names present at that moment. Every click then passes this
                            // same action object to a new model.
                            var action = ViewActionHelper.CreateExportAction(mgmtExportConfiguration,
                                Actions.Select(a => a.Name).ToArray(), exportTypeDefinition.ActionName);
                            subItem2.Items.Add(new BarButtonItem
                            {
                                Content = mgmtExportConfiguration.DisplayName,
                                Command = new DelegateCommand(() => { PerformAddAction(new MgmtDialogActionModel(this, action)); }, 
                                    () => !Actions.Any(a => a.ExportType == mgmtExportConfiguration.InternalName))
                            });
                        }
                    }
                }

                // The separator and the submenu are added together and only when at least one
                // export entry exists, so no empty submenu is shown.
                if (subItem2.Items.Count > 0)
                {
                    AddActionItems.Add(new BarItemSeparator());
                    AddActionItems.Add(subItem2);
                }
            }

            // This separator is always added, even when no submenu follows it.
            AddActionItems.Add(new BarItemSeparator());

            // Each Writeback field gets two entries: one under "Select", built with false for both
            // CreateRefAction and the model, and one under "Open", built with true for both.
            if (Table.Fields.Count(a => a.Type == ERPDataType.Writeback) > 0)
            {
                var subItem1 = new BarSubItem
                {
                    Content = tr._("Select")
                };
                foreach (var field in Table.Fields.Where(a => a.Type == ERPDataType.Writeback))
                {
                    subItem1.Items.Add(new BarButtonItem
                    {
                        Content = field.DisplayName,
                        Command = new DelegateCommand(() =>
                        {
                            PerformAddAction(new MgmtEditRefActionModel(this, ViewActionHelper.CreateRefAction(field, false), false));
                        })
                    });
                }

                AddActionItems.Add(subItem1);

                var subItem2 = new BarSubItem
                {
                    Content = tr._("Open")
                };
                foreach (var field in Table.Fields.Where(a => a.Type == ERPDataType.Writeback))
                {
                    subItem2.Items.Add(new BarButtonItem
                    {
                        Content = field.DisplayName,
                        Command = new DelegateCommand(() =>
                        {
                            PerformAddAction(new MgmtEditRefActionModel(this, ViewActionHelper.CreateRefAction(field, true), true));
                        })
                    });
                }

                AddActionItems.Add(subItem2);
            }

            // Reference fields get a "Select" submenu whose entries create CreateExtRef models. It
            // does not depend on m_forExtRef and sits beside the Writeback "Select" submenu when
            // both field kinds exist.
            if (Table.Fields.Count(f => f.Type == ERPDataType.Reference) > 0)
            {
                var subItem1 = new BarSubItem
                {
                    Content = tr._("Select")
                };
                foreach (var field in Table.Fields.Where(f => f.Type == ERPDataType.Reference))
                {
                    subItem1.Items.Add(new BarButtonItem
                    {
                        Content = field.DisplayName,
                        Command = new DelegateCommand(() => { PerformAddAction(new MgmtCreateExtRefActionModel(this, ViewActionHelper.CreateExtRefAction(field))); })
                    });
                }

                AddActionItems.Add(subItem1);
            }
        }

        public override bool IsWholeViewSupported => false;

        protected override void FillActions()
        {
            // Clearing first makes a repeated call rebuild the list rather than append duplicates.
            Actions.Clear();

            // In full mode every action of the view is sorted by type. Otherwise only the actions
            // returned by GetAdditionalActions are considered.
            if (FullMode)
            {
                foreach (var action in View.Actions)
                {
                    switch (action.ActionType)
                    {
                        // The four basic types always become dialog models, the same kind the
                        // basic menu entries create.
                        case ERPActionType.Create:
                        case ERPActionType.Edit:
                        case ERPActionType.View:
                        case ERPActionType.Clone:
                            Actions.Add(new MgmtDialogActionModel(this, action));
                            break;
                        case ERPActionType.Delete:
                        case ERPActionType.Scan:
                        case ERPActionType.Select:
                        case ERPActionType.RemoveRef:
                        case ERPActionType.ScanImportMail:
                        case ERPActionType.DesktopSearch:
                            // These types are kept only for an external reference dialog; in any
                            // other dialog they are recorded as ignored and get no model.
                            if (m_forExtRef)
                            {
                                Actions.Add(new MgmtDialogActionModel(this, action));
                            }
                            else
                            {
                                m_ignoredActions.Add(action);
                            }

                            break;
                        case ERPActionType.CreateExtRef:
                            Actions.Add(new MgmtCreateExtRefActionModel(this, action));
                            break;
                        // EditRef gets true and OpenRef gets false as the third model argument,
                        // which is the reverse of the pairing used by the Writeback "Open" and
                        // "Select" menu entries.
                        case ERPActionType.EditRef:
                            Actions.Add(new MgmtEditRefActionModel(this, action, true));
                            break;
                        case ERPActionType.OpenRef:
                            Actions.Add(new MgmtEditRefActionModel(this, action, false));
                            break;
                        // The three open types share one special model class.
                        case ERPActionType.OpenShortcut:
                        case ERPActionType.OpenScript:
                        case ERPActionType.OpenExe:
                            Actions.Add(new MgmtSpecialActionModel(this, action));
                            break;
                        // Any type not listed above, including future enum values, is recorded as
                        // ignored and not shown.
                        default:
                            m_ignoredActions.Add(action);
                            break;
                    }
                }
            }
            else
            {
                // The checks below test distinct types, so each action gives at most one model.
                // Types other than these five are dropped without being added to m_ignoredActions,
                // unlike in full mode.
                foreach (var action in ViewActionHelper.GetAdditionalActions(View.Actions))
                {
                    if (action.ActionType == ERPActionType.CreateExtRef)
                    {
                        Actions.Add(new MgmtCreateExtRefActionModel(this, action));
                    }

                    if (action.ActionType == ERPActionType.EditRef)
                    {
                        Actions.Add(new MgmtEditRefActionModel(this, action, true));
                    }

                    if (action.ActionType == ERPActionType.Create)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, action));
                    }

                    if (action.ActionType == ERPActionType.Edit)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, action));
                    }

                    // Clone and View both map to the same dialog model as Create and Edit, so they
                    // are checked together.
                    if (action.ActionType == ERPActionType.Clone ||
                        action.ActionType == ERPActionType.View)
                    {
                        Actions.Add(new MgmtDialogActionModel(this, action));
                    }
                }
            }
        }

        /// <summary>
        /// The dialog model returns false here; what that turns off is decided by the base class.
        /// </summary>
        protected override bool CreateMailImportAction => false;
    }
}
