namespace TorroNix.Config
{
    internal class LocalActionsOutlookAddinSettingsModel
    {

    }
}
