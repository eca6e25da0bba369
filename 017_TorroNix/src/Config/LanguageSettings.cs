namespace TorroNix.Config
{
    internal class LanguageSettings
    {

    }
}
