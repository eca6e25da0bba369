using MelnoTec.Common;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Selection entry for a dialog, a default entry or a not allowed entry
    /// </summary>
    internal class DialogSelectionHelper
    {
        /// <summary>
        /// Constructor for an entry representing a dialog
        /// </summary>
        /// <param name="dialog">the dialog</param>
        public DialogSelectionHelper(MgmtDialog dialog)
        {
            Dialog = dialog;
            Name = dialog.Name;
            IsAllowed = true;
        }

        /// <summary>
        /// Constructor for an entry without a dialog
        /// </summary>
        /// <param name="isAllowed">whether the entry is allowed</param>
        /// <param name="isDialog">whether the entry stands for the default dialog</param>
        public DialogSelectionHelper(bool isAllowed, bool isDialog)
        {
            Dialog = null;
            IsAllowed = isAllowed;
            // isDialog only picks the label of an allowed entry; a not-allowed entry is always
            // labelled "Nicht erlaubt".
            if (isAllowed)
            {
                if (isDialog)
                    Name = tr._("Standarddialog");
                else
                    Name = tr._("Standard");
            }
            else
            {
                Name = tr._("Nicht erlaubt");
            }
        }

        /// <summary>
        /// Constructor for an entry with a name and an id object
        /// </summary>
        /// <param name="isAllowed">whether the entry is allowed</param>
        /// <param name="name">display name</param>
        /// <param name="idObj">id object of the entry</param>
        public DialogSelectionHelper(bool isAllowed, string name, object idObj)
        {
            Dialog = null;
            IsAllowed = isAllowed;
            Name = name;
            IdObj = idObj;
        }

        public object IdObj { get; private set; }

        public bool IsAllowed { get; private set; }

        public string IconName
        {
            get
            {
                // Not allowed takes precedence; allowed entries without a dialog get the default
                // icon, all others the dialog icon.
                if (!IsAllowed)
                    return "/MelnoTecDMSClientPluginERP;component/Resources/Cancel_16x16.png";

                if (IsAllowed && Dialog == null)
                    return "/MelnoTecDMSClientPluginERP;component/Resources/Default_16x16.png";

                return "/MelnoTecDMSClientPluginERP;component/Resources/Dialog_16x16.png";
            }
        }

        public string Name { get; set; }

        public MgmtDialog Dialog { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is DialogSelectionHelper)
            {
                var other = obj as DialogSelectionHelper;
                // Dialogs are compared by Id, so different instances with the same Id match. IdObj
                // is compared with == on object, which is reference equality. Name takes no part.
                return other.Dialog?.Id == Dialog?.Id && other.IsAllowed == IsAllowed && other.IdObj == IdObj;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Sum of the parts; a null Dialog or IdObj adds nothing to the hash.
            int hash = IsAllowed.GetHashCode();
            if (Dialog != null)
                hash += Dialog.GetHashCode();
            if (IdObj != null)
                hash += IdObj.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
