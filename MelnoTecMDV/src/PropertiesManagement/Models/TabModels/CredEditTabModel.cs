using System.Linq;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Config;
using TorroNix.PropertiesManagement.Models.ObjectModels;
using TorroNix.PropertiesManagement.Views;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    /// <summary>
    /// The rights tab of the properties dialog: the rules of the chosen files or folders (read from the first, written
    /// to all), inheritance stopped or not and inaccessible entries hidden (folders); the rights editor is CredEditModel.
    /// </summary>
    internal class CredEditTabModel : PropertiesTabModelBase
    {
        /// <summary>Which rights the tab offers: a folder's (folder and file rights) or a file's.</summary>
        public enum RightsToShow { Folder, File }

        private readonly IParentWindow m_parentWindow;
        private readonly ICredentialPropertiesObjectModel[] m_items;
        private readonly ItemsCredentialProvider m_provider;
        private readonly bool m_initialStop;
        private readonly bool? m_initialHide;

        public CredEditTabModel(IParentWindow parentWindow, ICredentialPropertiesObjectModel[] items, RightsToShow rights, bool folderCredentials, bool showInheritance)
        {
            m_parentWindow = parentWindow;
            m_items = items;
            Name = tr._("Berechtigungen");
            ImageName = "Key";
            FolderCredentials = folderCredentials;
            ShowInheritance = showInheritance;
            var connection = items.OfType<PropertiesObjectModelBase>().FirstOrDefault()?.Connection;
            m_provider = new ItemsCredentialProvider(connection, items, rights == RightsToShow.Folder, showInheritance);
            Model = new CredEditModel(true) { Title = Name, WithInheritance = showInheritance, IsEditable = true };
            Model.Add(m_provider);
            Model.LoadEntities();
            m_initialStop = StopInheritance = items.All(a => a.StopInheritance);
            m_initialHide = HideInaccessible = items.Select(a => a.HideInaccessible).Distinct().Count() == 1 ? items.First().HideInaccessible : null;
        }

        public CredEditModel Model { get; }

        /// <summary>The rules are a folder's (hide inaccessible entries is offered).</summary>
        public bool FolderCredentials { get; }

        public bool ShowInheritance { get; }

        public bool StopInheritance { get => GetValue<bool>(); set => SetValue(value); }

        public bool? HideInaccessible { get => GetValue<bool?>(); set => SetValue(value); }

        /// <summary>
        /// The folders' further options (ExtendedCredOptions): hide inaccessible entries - undecided while the
        /// chosen folders differ, until a value is chosen.
        /// </summary>
        [Command]
        public void ShowExtendedOptions()
        {
            var dialog = new ExtendedCredOptions();
            dialog.CheckHideInaccessible.IsThreeState = HideInaccessible == null;
            dialog.CheckHideInaccessible.IsChecked = HideInaccessible;
            if (m_parentWindow.HostDialog(dialog) == true)
                HideInaccessible = dialog.CheckHideInaccessible.IsChecked;
        }

        public bool CanShowExtendedOptions() => FolderCredentials && !IsReadOnly;

        public override bool NeedsLock => false;

        internal override bool HasChanges => Model.HasChanges || StopInheritance != m_initialStop || HideInaccessible != m_initialHide;

        internal override bool CommitData()
        {
            if (!Model.HasChanges && StopInheritance == m_initialStop && HideInaccessible == m_initialHide)
                return true;
            if (!Model.RemoveUnknownUsers())
                return false;
            m_provider.SetCredentialRules(Model.GetCredentials(m_provider));
            foreach (var item in m_items)
            {
                item.StopInheritance = StopInheritance;
                if (FolderCredentials) item.HideInaccessible = HideInaccessible;
            }
            Model.SaveState();
            return true;
        }
    }
}
