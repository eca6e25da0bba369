/*
 * Base node of an editable configuration tree for a WPF view. Name, display name, editability and
 * mail profiles are stored through BindableBase's GetValue/SetValue, so bindings are notified when
 * they change. Each item knows its parent group, which supplies inherited protection and the
 * display-name uniqueness test used by Check. A command copies the internal name to the clipboard
 * and is enabled only while that name is non-empty. Subclasses override IsGroup, SubItems,
 * IconName, HasChanges and Check.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Mapping;
using MelnoTec.SME.GUI;

using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    public abstract class ApplicationConfigItem : BindableBase
    {
        private bool m_protectionEnabled;
        
        /// <summary>
        /// Only code in this assembly can create items. Name starts empty, so the copy command
        /// stays disabled until a name is assigned.
        /// </summary>
        internal ApplicationConfigItem()
        {
            this.Name = string.Empty;
            this.DisplayName = string.Empty;
            this.IsEditable = true;
            this.CopyInternalNameCommand = new DelegateCommand(
                                                new Action(DoCopyInternalName),
                                                new Func<bool>(CanCopyInternalName),
                                                null);
        }

        public virtual bool IsGroup { get { return false; } }

        /// <summary>
        /// Each read returns a new empty collection, so anything added to it on a plain item is
        /// lost; groups override this with a real collection.
        /// </summary>
        public virtual Collection<ApplicationConfigItem> SubItems { get { return new Collection<ApplicationConfigItem>(); } }

        public bool IsEditable
        {
            get { return GetValue<bool>("IsEditable"); }
            set { SetValue(value, "IsEditable"); }
        }

        public string Name
        {
            get { return GetValue<string>("Name"); }
            set { SetValue(value, "Name"); }
        }

        public string DisplayName
        {
            get { return GetValue<string>("DisplayName"); }
            set { SetValue(value, "DisplayName"); }
        }

        public DelegateCommand CopyInternalNameCommand
        {
            get { return GetValue<DelegateCommand>("CopyInternalNameCommand"); }
            set { SetValue(value, "CopyInternalNameCommand"); }
        }

        /// <summary>
        /// Unlike the properties above, Description raises no change notification.
        /// </summary>
        public string Description { get; set; }

        public virtual string IconName
        {
            get
            {
                return string.Empty;
            }
        }

        public bool ProtectionEnabled
        {
            // Protection is inherited: the result is true if this item's flag or any ancestor's
            // flag is set. For example, a child set to false under a protected parent still
            // reports true, and setting false here cannot clear an ancestor's flag.
            get { return m_protectionEnabled ? m_protectionEnabled : Parent?.ProtectionEnabled == true; }
            set { m_protectionEnabled = value; }
        }

        public ObservableCollection<IMailConfiguration> MailProfiles
        {
            get { return GetValue<ObservableCollection<IMailConfiguration>>("MailProfiles"); }
            set { SetValue(value, "MailProfiles"); }
        }

        internal ISMEHelperService HelperService { get; set; }

        internal virtual bool HasChanges() { return false; }

        /// <summary>
        /// The owning group assigns Parent whenever its SubItems collection changes.
        /// </summary>
        public ApplicationConfigParameterGroup Parent { get; set; }
        
        internal void RemoveFromParent()
        {
            Parent?.Remove(this);
        }

        /// <summary>
        /// This needs a non-null Parent; the group override skips this call for the root group.
        /// </summary>
        internal virtual void Check()
        {
            // The trimmed name is written back before the duplicate test, so " Total " is stored
            // and compared as "Total".
            this.DisplayName = this.CheckName(this.DisplayName, "Name");
            if (this.Parent.CheckDisplayNameExists(this))
            {
                throw new CheckContainerException(tr._("Der Anzeigename {0} existiert bereits in der aktuellen Gruppe.", this.DisplayName), this);
            }
        }

        /// <summary>
        /// Null becomes empty and the text is trimmed; an empty result throws, and a result
        /// containing the space character throws. Both errors carry this item.
        /// </summary>
        private string CheckName(string name, string paramName)
        {
            if (name == null)
            {
                name = string.Empty;
            }
            name = name.Trim();

            if (name.Length == 0)
            {
                throw new CheckContainerException(tr._("'{0}' darf nicht leer sein!", paramName), this);
            }
            else
            {
                if (name.Contains(" "))
                {
                    throw new CheckContainerException(tr._("Das {0} des Parameters darf keine Leerzeichen enthalten.", paramName), this);
                }
            }
            return name;
        }

        private bool CanCopyInternalName()
        {
            return !string.IsNullOrEmpty(this.Name);
        }

        private void DoCopyInternalName()
        {
            try
            {
                // Clipboard access can throw; the exception is logged and not rethrown, so the
                // command never fails the UI.
                System.Windows.Clipboard.SetText(this.Name);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }
}
