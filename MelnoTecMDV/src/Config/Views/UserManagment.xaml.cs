using System;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using DevExpress.Xpf.Grid;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for UserManagment.xaml
    /// </summary>
    public partial class UserManagement : UserControl
    {
        public UserManagement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sorts the user grid by credential type first and then by name, and keeps the default
        /// record connection at the top of the users.
        /// </summary>
        private void entityGrid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            GridControl? grid = sender as GridControl;
            if (grid is not null)
            {
                // In case of the user list, the object type should also be sorted.
                if (string.Equals(e.Column.FieldName, "CredObjectType"))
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
                                // The subtraction runs entity2 minus entity1, so a higher enum
                                // value sorts first in ascending order. Example: types 1 and 2
                                // give a diff of 1, a result of 1, and entity1 goes after entity2.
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
                                    if (string.Equals(entity1.Name, AdminListViewModelHelper.DefaultRecordConnectionName, StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(entity2.Name, AdminListViewModelHelper.DefaultRecordConnectionName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // This is a case-sensitive check, so two names that differ
                                        // only in case both count as the default connection, and
                                        // the first one wins.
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
                                // Names are compared with the current culture.
                                e.Result = string.Compare(entity1.Name, entity2.Name);
                            }
                        }
                    }
                    // The result is marked as handled even when a row is not an
                    // AuthEntityModelBase, and then it keeps its default value.
                    e.Handled = true;
                    return;
                }
                // Alphabetically sort all other user properties.
                else
                {
                    // Values that are not strings become null, and null sorts before any text.
                    e.Result = String.Compare(e.Value1 as string, e.Value2 as string);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// This event handler ensures that the content scrollview will be reset to its initial state after a user list entry has been selected.
        /// This way, the input fields of the editor will always be visible even if the click occurred at a bottom field.
        /// </summary>
        private void entityGrid_OnSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            this.generalScrollView.ScrollToTop();
        }
    }
}
