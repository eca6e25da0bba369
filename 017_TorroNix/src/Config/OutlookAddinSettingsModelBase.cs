namespace TorroNix.Config
{
    internal class OutlookAddinSettingsModelBase
    {

    }
}
