/*
 * Bindable holder for a custom id string, built from a plain string or from a
 * UserManagementCustomId whose other members are dropped; ToServerType builds a fresh server
 * object with the current Id and empty source names.
 */
using System.Linq.Expressions;
using TorroNix.Models;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Mvvm;

namespace TorroNix.Config
{
    class CustomIdWrapper : BindableBase
    {
        public CustomIdWrapper(string id)
        {
            Id = id;
        }

        public CustomIdWrapper(UserManagementCustomId item)
        {
            Id = item.Id;
        }

        public string Id
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public UserManagementCustomId ToServerType()
        {
            return new UserManagementCustomId { Id = Id, SourceName = string.Empty, SourceDisplayName = string.Empty };
        }
    }
}
