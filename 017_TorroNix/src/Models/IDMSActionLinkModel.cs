namespace TorroNix.Models
{
    internal interface IDMSActionLinkModel
    {

    }
}
