namespace TorroNix.Config
{
    internal class PasswordPolicyItem
    {

    }
}
