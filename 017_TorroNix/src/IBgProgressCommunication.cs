namespace TorroNix
{
    internal interface IBgProgressCommunication
    {

    }
}
