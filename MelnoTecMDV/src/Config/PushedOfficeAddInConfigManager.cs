/*
 * A pushed configuration manager for the office add-in with a single group, "addin", under its
 * root. That group holds one flag, save-as-msg, which defaults to false.
 */
namespace TorroNix.Config
{
    class PushedOfficeAddInConfigManager : PushConfigManager
    {
        private readonly PushedOfficeAddinConfigGroup officeConfigGroup;

        internal PushedOfficeAddInConfigManager()
        {
            officeConfigGroup = new PushedOfficeAddinConfigGroup(RootGroup, "addin");
        }

        public PushedOfficeAddinConfigGroup Office => officeConfigGroup;
    }

    class PushedOfficeAddinConfigGroup : PushGroup
    {
        private readonly JsonConfigPushValue<bool> saveAsMsg;

        public PushedOfficeAddinConfigGroup(PushGroup parent, string name) : base(parent, name)
        {
            saveAsMsg = new JsonConfigPushValue<bool>(this, "save-as-msg", false);
        }

        public JsonConfigPushValue<bool> SaveAsMsg => saveAsMsg;
    }
}
