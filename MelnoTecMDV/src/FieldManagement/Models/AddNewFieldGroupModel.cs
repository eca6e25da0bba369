/*
 * Backs a dialog that asks for the name of a new field group, prefilled with a translated default.
 * Close sets Result to true and Cancel sets it to false, and each then asks the helper service, if
 * there is one, to close the window.
 */
namespace TorroNix.FieldManagement.Models
{
    using MelnoTec.Common;
    using MelnoTec.Common.WPF;
    using MelnoTec.DMS.ClientPlugin.API;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.DataAnnotations;
    using System;

    internal class AddNewFieldGroupModel : ViewModelBase
    {
        private IParentWindow m_ParentWindow;

        internal AddNewFieldGroupModel(IParentWindow parentWindow)
        {
            m_ParentWindow = parentWindow;
            GroupName = tr._("New Group");
        }

        /// <summary>
        /// Looked up on each access and may be null, so the commands call it with a null check.
        /// </summary>
        public IHelperService HelperService => GetService<IHelperService>();

        public String GroupName
        {
            get { return GetValue<String>(); }
            set { SetValue<String>(value); }
        }

        public Boolean Result
        {
            get;
            set;
        }

        [Command]
        public void Close()
        {
            Result = true;
            HelperService?.CloseWindow();
        }

        /// <summary>
        /// Enables the Close command only while the name passes Helper.ValidFieldName.
        /// </summary>
        public Boolean CanClose()
        {
            return Helper.ValidFieldName(GroupName);
        }

        [Command]
        public void Cancel()
        {
            Result = false;
            HelperService?.CloseWindow();
        }

        public Boolean CanCancel()
        {
            return true;
        }
    }
}
