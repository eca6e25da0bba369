namespace TorroNix.IPC
{
    internal class LookupPhoneNumberResult
    {

    }
}
