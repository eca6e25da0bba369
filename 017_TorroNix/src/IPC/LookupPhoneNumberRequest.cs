namespace TorroNix.IPC
{
    internal class LookupPhoneNumberRequest
    {

    }
}
