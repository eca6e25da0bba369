/*
 * Two context-menu actions, delete and destroy, that forward to the TableViewModel passed in at
 * construction. Reading Command builds a new DelegateCommand each time. Running it asks the model
 * for the entities to act on, either the whole view or the selection depending on the
 * ERPViewAction's UseWholeView, and passes them to DoDelete or DoDestroy. Its can-execute check
 * always tests the current selection through CanDelete or CanDestroy. NeedsEntry is fixed to true,
 * and each icon is a fixed pack resource path.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Simple ContextMenuAction -model for delete action
    /// </summary>
    class DeleteContextMenuAction : ContextMenuAction
    {
        /// <summary>
        /// Supplies both the entity list to act on and the permission check; only the constructor
        /// assigns it.
        /// </summary>
        private TableViewModel model;
        private string name;
        /// <summary>
        /// Only UseWholeView is read from this action.
        /// </summary>
        private ERPViewAction action;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">display name of action</param>
        /// <param name="model">the TableViewModel</param>
        /// <param name="action">the ERPViewAction to model this action</param>
        public DeleteContextMenuAction(string name, TableViewModel model, ERPViewAction action)
        {
            this.model = model;
            this.name = name;
            this.action = action;
        }

        public override string Name
        {
            get
            {
                return name;
            }
        }

        public override bool NeedsEntry
        {
            get
            {
                return true;
            }
        }

        public override ICommand<object> Command
        {
            get
            {
                // The command argument a is ignored by both delegates, so the same command behaves
                // identically whatever parameter the menu binds.
                return new DelegateCommand<object>(
                    (a) =>
                    {
                        model.DoDelete(model.GetEntities(action.UseWholeView));
                    },
                    (a) =>
                    {
                        // The check reads SelectedEntities even when execution uses the whole
                        // view, so with UseWholeView set an empty selection still disables the
                        // command.
                        return model.CanDelete(model.SelectedEntities.ToArray());
                    });
            }
        }

        public override string IconName
        {
            get
            {
                return "/MelnoTecDMSClientPluginERP;component/Resources/Delete_16x16.png";
            }
        }
    }

    /// <summary>
    /// Simple ContextMenuAction -model for destroy action
    /// </summary>
    class DestroyContextMenuAction : ContextMenuAction
    {
        private TableViewModel model;
        private string name;
        private ERPViewAction action;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">display name of action</param>
        /// <param name="model">the TableViewModel</param>
        /// <param name="action">the ERPViewAction to model this action</param>
        public DestroyContextMenuAction(string name, TableViewModel model, ERPViewAction action)
        {
            this.model = model;
            this.name = name;
            this.action = action;
        }

        public override string Name
        {
            get
            {
                return name;
            }
        }

        public override bool NeedsEntry
        {
            get
            {
                return true;
            }
        }

        public override ICommand<object> Command
        {
            get
            {
                return new DelegateCommand<object>(
                    (a) =>
                    {
                        // Same flow as the delete action, routed to DoDestroy instead of DoDelete.
                        model.DoDestroy(model.GetEntities(action.UseWholeView));
                    },
                    (a) =>
                    {
                        // As in the delete action, enablement follows the selection, not the
                        // entity set that GetEntities later returns.
                        return model.CanDestroy(model.SelectedEntities.ToArray());
                    });
            }
        }

        public override string IconName
        {
            get
            {
                return "/MelnoTecDMSClientPluginERP;component/Resources/delete_forever_16x16.png";
            }
        }
    }
}
