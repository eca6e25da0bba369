/*
 * Code-behind for a resource dictionary of user-management templates, plus a selector that picks
 * among them. The sort handler orders AuthEntityModelBase rows by numeric credential type, then by
 * name, with the default record connection ahead of other users. Two editor events share
 * FocusOnNewEntityEditor, which focuses a text editor bound to a new entity. The selector lazily
 * builds this dictionary once per thread and chooses templates by credential type.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using MelnoTec.DMS.ClientPlugin.API.Credentials;

namespace TorroNix.Config.Views
{
    public partial class UserManagementResources : ResourceDictionary
    {
        public UserManagementResources()
        {
            InitializeComponent();
        }

        private void entityGrid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            GridControl? grid = sender as GridControl;
            if (grid is not null)
            {
                // Retrieve the entites of the rows being compared.
                object? obj1 = grid.GetRowByListIndex(e.ListSourceRowIndex1);
                object? obj2 = grid.GetRowByListIndex(e.ListSourceRowIndex2);
                AuthEntityModelBase? entity1 = obj1 as AuthEntityModelBase;
                if (entity1 is not null)
                {
                    AuthEntityModelBase? entity2 = obj2 as AuthEntityModelBase;
                    if (entity2 is not null)
                    {
                        if (entity1.CredObjectType != entity2.CredObjectType)
                        {
                            // The difference is reversed, type2 minus type1: with entity1 at type
                            // 2 and entity2 at type 1, diff is -1 and Result -1, so higher numeric
                            // types rank as smaller.
                            int diff = (int)entity2.CredObjectType - (int)entity1.CredObjectType;
                            if (diff < 0)
                            {
                                e.Result = -1;
                            }
                            else if (diff > 0)
                            {
                                e.Result = 1;
                            }
                            else
                            {
                                e.Result = 0;
                            }
                        }
                        // If they are the same kind of credential, we can proceed compare their Names.
                        else
                        {
                            // The default record connection is always placed before the other users.
                            if (entity1.CredObjectType == CredentialObjectType.User)
                            {
                                // The default name is matched ignoring case, and a matching row
                                // gets Result -1 against any other user name.
                                if (string.Equals(entity1.Name, AdminListViewModelHelper.DefaultRecordConnectionName, StringComparison.OrdinalIgnoreCase)
                                    || string.Equals(entity2.Name, AdminListViewModelHelper.DefaultRecordConnectionName, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!string.Equals(entity1.Name, entity2.Name))
                                    {
                                        e.Result = string.Equals(entity1.Name, AdminListViewModelHelper.DefaultRecordConnectionName, StringComparison.OrdinalIgnoreCase)
                                                    ? -1
                                                    : 1;
                                        e.Handled = true;
                                        return;
                                    }
                                }
                            }
                            // string.Compare here is culture-sensitive and case-sensitive, and a
                            // null name ranks before any non-null name.
                            e.Result = string.Compare(entity1.Name, entity2.Name);
                        }
                    }
                }
                // Rows that are not both AuthEntityModelBase get no Result assigned here, yet the
                // event is still marked handled.
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Loaded and DataContextChanged both route here, so focus follows an editor shown with, or
        /// switched to, a new entity.
        /// </summary>
        void entityTextEdit_Loaded(object sender, RoutedEventArgs e)
        {
            FocusOnNewEntityEditor(sender);
        }

        void entityTextEditContext_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FocusOnNewEntityEditor(sender);
        }

        private void FocusOnNewEntityEditor(object? sender)
        {
            TextEdit? textEdit = sender as TextEdit;
            if (textEdit is not null)
            {
                // An editor that already has keyboard focus is left alone, so repeated events do
                // not call Focus again.
                if (textEdit.IsKeyboardFocused == false)
                {
                    // Check if the data context is a new user, the text editor control lost focus and set a new one.
                    if ((textEdit.DataContext as AuthEntityModelBase)?.IsNewEntity == true)
                    {
                        // The null-conditional test makes a missing or non-entity data context
                        // count as not new.
                        textEdit.Focus();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Helper class to distinguish between Userdata and Password templates.
    /// </summary>
    class UserManagementTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each thread gets its own dictionary, built on that thread's first SelectTemplate call,
        /// since WPF resources belong to the thread that created them.
        /// </summary>
        [ThreadStatic]
        static ResourceDictionary? s_ResourceDictionary;

        public override DataTemplate SelectTemplate(object? item, DependencyObject container)
        {
            if (s_ResourceDictionary is null)
            {
                s_ResourceDictionary = new UserManagementResources();
            }
            AuthEntityModelBase? authEntityModelBase = item as AuthEntityModelBase;
            if (authEntityModelBase is not null)
            {
                if (authEntityModelBase.CredObjectType == CredentialObjectType.User)
                {
                    // The cast yields null when the key is missing or its resource is not a
                    // DataTemplate.
                    return s_ResourceDictionary["UserData"] as DataTemplate;
                }
                else if (authEntityModelBase.CredObjectType == CredentialObjectType.Token)
                {
                    return s_ResourceDictionary["AccessToken"] as DataTemplate;
                }
            }
            // Other credential types and non-entity items get null, leaving the choice to WPF's
            // default template lookup.
            return null;
        }
    }

}
