/*
 * Toolbar item bound to a view action that is either fixed at construction or fetched through a
 * function on each read, with the fixed one preferred. Visibility combines an optional predicate
 * with the base flag, and RaiseVisibleChanges raises a change notification for the predicate so
 * bindings re-read it.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Stellt ein Toolbaritem dar, das <see cref="ERPViewAction"/> enthält.
    /// </summary>
    internal class ActionToolbarItemModel : ToolbarItemModel
    {
        private Func<ERPViewAction> getAction;
        private ERPViewAction action;
        public ActionToolbarItemModel(Func<ERPViewAction> getAction)
        {
            this.getAction = getAction;
        }
        public ActionToolbarItemModel(ERPViewAction action)
        {
            this.action = action;
            // Only this constructor copies the action's name and icon; with the function
            // constructor ActionName falls back to Name.
            this.Name = action.DisplayName;
            this.IconName = action.IconName;
        }

        public ActionToolbarItemModel()
        {

        }
        public ERPViewAction Action
        {
            get
            {
                if (this.action != null) { return this.action; }
                if (this.getAction != null)
                {
                    return this.getAction();
                }
                return null;
            }
        }

        public Func<bool> IsVisibleFunc
        {
            get { return this.GetValue<Func<bool>>(); }
            set { this.SetValue(value); }
        }

        public override bool IsVisible
        {
            get
            {
                if (this.IsVisibleFunc != null)
                {
                    // Both must hold, so a predicate that returns false hides the item even when
                    // base.IsVisible is true.
                    return this.IsVisibleFunc() && base.IsVisible;
                }
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
            }
        }

        public string ActionName
        {
            get { return this.Action?.ActionName ?? this.Name; }
        }

        public void RaiseVisibleChanges()
        {
            this.RaisePropertyChanged(nameof(this.IsVisibleFunc));
        }

        /// <summary>
        /// Copies only the command and the visibility predicate; the action, name and icon stay as
        /// they were.
        /// </summary>
        internal void Update(ActionToolbarItemModel am)
        {
            this.Command = am.Command;
            this.IsVisibleFunc = am.IsVisibleFunc;
        }
    }
}
