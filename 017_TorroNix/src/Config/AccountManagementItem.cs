namespace TorroNix.Config
{
    internal class AccountManagementItem
    {

    }
}
