namespace TorroNix.Config
{
    internal class CredEditModel
    {

    }
}
