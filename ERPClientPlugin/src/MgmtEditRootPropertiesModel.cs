/*
 * Backs an editor for the application management root properties, keeping the loaded properties as
 * a baseline and splitting their editing among a menu model, an extended-configuration text and a
 * credential model. Reload pushes a properties object into all three and records the configuration
 * text, and HasChanges compares against that state to enable Save and Revert. Save builds an
 * edited clone, stores it through the element cache on a background task shown in a wait window,
 * then reloads from the returned properties.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.MenuEditor;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class MgmtEditRootPropertiesModel : ViewModelBase
    {
        private MgmtRootProperties RootProps { get; set; }
        /// <summary>
        /// Used for its helper service, which shows the wait window and error messages.
        /// </summary>
        private AppManagementModel m_appModel;
        /// <summary>
        /// Configuration text as last loaded; HasChanges compares the edited text against it.
        /// </summary>
        private string m_extConfig;

        public MgmtEditRootPropertiesModel(MgmtCache elementCache, MgmtRootProperties props, AppManagementModel appModel)
        {
            ElementCache = elementCache;
            m_appModel = appModel;

            IconName = "Folder";
            SaveCommand = new DelegateCommand(PerformSave, CanPerformSave);
            RevertCommand = new DelegateCommand(PerformRevert, CanPerformRevert);

            MenuModel = new MenuRootModel(elementCache, null, false);
            CredModel = new CredEditModel(elementCache.Addon, CredPermissionInfo.ApplicationManagementInfo);
            CredModel.WithInheritance = false;

            // Runs after both child models exist, since Reload fills them.
            Reload(props);
        }

        public MgmtCache ElementCache { get; private set; }

        public IMenuRootModel MenuModel
        {
            get { return GetValue<IMenuRootModel>(); }
            private set { SetValue<IMenuRootModel>(value); }
        }

        public string ExtConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        public CredEditModel CredModel { get; private set; }

        public string IconName
        {
            get { return GetValue<string>(); }
            private set { SetValue<string>(value); }
        }

        public string DisplayName
        {
            get { return tr._("App Config"); }
        }

        public void Reload(MgmtRootProperties props)
        {
            RootProps = props;

            // HACK because TextEdit doesn't trigger OnValuesChanged on focus lost,
            // which is needed to update this. Revert back to correct value afterwards.
            var savedExtendedConfiguration = props.ExtendedConfiguration;
            MenuModel.Update(props);
            // Takes the value MenuModel.Update left in props, while the next line restores props
            // itself, so RootProps keeps its loaded text.
            m_extConfig = ExtConfiguration = props.ExtendedConfiguration;
            props.ExtendedConfiguration = savedExtendedConfiguration;

            CredModel.SetCredRules(props.CredRules);
        }

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand RevertCommand { get; private set; }

        ISMEHelperService HelperService
        {
            get { return GetService<ISMEHelperService>(); }
        }

        public bool HasChanges
        {
            // Drives both CanPerformSave and CanPerformRevert, so either command is enabled only
            // while one of the three parts differs from the loaded state.
            get { return ExtConfiguration != m_extConfig || MenuModel.HasChanges || CredModel.HasChanges; }
        }

        private bool CanPerformSave()
        {
            return HasChanges;
        }

        private bool CanPerformRevert()
        {
            return HasChanges;
        }

        private void PerformRevert()
        {
            Reload(RootProps);
        }

        private MgmtRootProperties GetRootProps()
        {
            // Edits go into a clone, so RootProps stays unchanged if saving fails and Revert still
            // restores the loaded values.
            var result = RootProps.Clone(ElementCache.Addon.ERPConnection);
            result.State = MgmtChangeState.ModifiedOrVerifiedStatus;
            result.ExtendedConfiguration = ExtConfiguration;

            MenuModel.SaveChanges(result);

            // Unedited credential rules stay as cloned from RootProps.
            if (CredModel.HasChanges)
            {
                result.CredRules = CredModel.GetCredRules();
            }

            return result;
        }

        private void PerformSave()
        {
            try
            {
                if (!CredModel.RemoveUnknownUsers())
                    return; // warned and aborted save

                CredModel.WarnIfUnusedCredObject();

                MgmtRootProperties props = GetRootProps();
                Task task = Task.Run(() =>
                {
                    // Replaces the captured props with the result of the save, which Reload then
                    // uses.
                    props = ElementCache.SaveMgmtRootProperties(props);
                });

                WaitWindow.Show(tr._("Save Application Management Root properties..."), task, m_appModel.HelperService);
                Reload(props);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                // The model is not reloaded here, so the user's unsaved edits remain.
                m_appModel.HelperService.ShowMessage(tr._("Error saving root properties! Exception: \n{0}", ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }
    }
}
