/*
 * View model for a single menu entry that converts a connection menu item through a supplied
 * function. It tracks the entry's favourite flag and wraps the item's command for binding. The
 * parent group calls Update whenever its source list changes. A local favourite change is sent to
 * MenuFavouriteHelper and is kept only if that call succeeds. Timestamps stop an incoming update
 * from overwriting a newer local favourite change.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.SystemItems;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System;
using System.Windows.Input;
using IMenuItem = MelnoTec.ERP.Connection.IMenuItem;
using ICommand = System.Windows.Input.ICommand;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class MenuItemModel : MenuModelBase
    {
        private Func<IMenuItem, MelnoTec.DMS.ClientPlugin.API.IMenuItem> m_convertItem;
        /// <summary>
        /// Compared with m_lastFavouriteChanged in Update; both start at MinValue, so the first
        /// Update always copies the favourite flag.
        /// </summary>
        private DateTime m_lastUpdate = DateTime.MinValue;
        private DateTime m_lastFavouriteChanged = DateTime.MinValue;
        public MenuItemModel(MenuGroupModel parent, IMenuItem item, Func<IMenuItem, MelnoTec.DMS.ClientPlugin.API.IMenuItem> convertItem)
        {
            Parent = parent;
            m_convertItem = convertItem;
            Update(item);

            // Built once from the item passed to the constructor; later Update calls replace Item
            // but not Command.
            Command = GetCommand(Item?.Command, parent?.Parent?.ParentWindow);
            ChangeIsFavouriteCommand = new DelegateCommand(() => IsFavourite = !IsFavourite);
        }
        public void Update(IMenuItem item)
        {
            Item = m_convertItem(item);

            // Gab es in der Zeit nach diesem Update eine Änderung am Wert "IsFavourite"?
            if (m_lastFavouriteChanged <= m_lastUpdate)
                SetProperty(() => IsFavourite, item.IsFavourite);

            // Example: an update at t0, then the user toggles at t1 > t0. The next update at t2
            // skips copying the flag because t1 > t0. Afterwards m_lastUpdate = t2, so later
            // updates copy it again.
            m_lastUpdate = DateTime.Now;
        }

        public bool ForPreview => Parent.ForPreview;

        public double ScaleFactor => this.Parent.ScaleFactor;
        MenuGroupModel Parent { get; }

        public MelnoTec.DMS.ClientPlugin.API.IMenuItem Item
        {
            get => GetProperty(() => Item);
            private set => SetProperty(() => Item, value);
        }
        public override string Id => Item.Id;
        public bool IsFavourite
        {
            get => GetProperty(() => IsFavourite);
            set
            {
                // Only SubMenuItem entries can change favourite state. The timestamp is set even
                // when the helper call then fails.
                if (Item is SubMenuItem submenu && IsFavourite != value)
                {
                    m_lastFavouriteChanged = DateTime.Now;
                    bool ok;
                    if (!value)
                        ok = MenuFavouriteHelper.RemoveFavourite(submenu, Parent.Parent.Addon, HelperService);
                    else
                        ok = MenuFavouriteHelper.AddFavourite(submenu, Parent.Parent.Addon, HelperService);

                    // If the helper reports failure, IsFavourite keeps its old value.
                    if (ok)
                        SetProperty(() => IsFavourite, value);
                }
            }
        }

        public ISMEHelperService HelperService
        {
            get
            {
                return this.Parent.Parent.HelperService;
            }
        }

        public ICommand Command { get; }
        public ICommand ChangeIsFavouriteCommand { get; }

        /// <summary>
        /// Commands typed ICommand&lt;IAppParentWindow&gt; receive the window itself, others
        /// receive its Id. CanExecute follows the same rule and returns false when there is no
        /// command.
        /// </summary>
        private DelegateCommand GetCommand(ICommand cmd, IAppParentWindow pwin)
        {
            return new DelegateCommand (() =>
            {
                if (cmd != null)
                {
                    try
                    {
                        if (cmd is ICommand<IAppParentWindow>)
                            cmd.Execute(pwin);
                        else
                            cmd.Execute(pwin?.Id);
                    }
                    catch (Exception exception)
                    {
                        // Execution errors are logged so a failing menu command does not propagate
                        // into the UI.
                        Logging.WriteException(exception);
                    }
                }
            },
            () => cmd == null ? false :
                (cmd is ICommand<IAppParentWindow> ? cmd.CanExecute(pwin) : cmd.CanExecute(pwin?.Id)));
        }
    }
}
