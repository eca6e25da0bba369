/*
 * Accepts only links whose text is "dms" in any letter case. It passes them, with the open type,
 * parent window and flags, to BafLinks.OpenLink using the addon given at construction.
 */
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.DMS.ClientPlugin.API;

internal sealed class LinkHandler : ILinkHandler
{
    private ConnectionAddon connectionAddon;

    public LinkHandler(ConnectionAddon connectionAddon)
    {
        this.connectionAddon = connectionAddon;
    }

    /// <inheritdoc/>
    public bool CanProcessLink(string link)
    {
        return link.ToLower() == "dms";
    }

    /// <inheritdoc/>
    public void ProcessLink(string link, LinkOpenType openType, IParentWindow parrentWindow, LinkFlags flags)
    {
        BafLinks.OpenLink(connectionAddon, link, openType, parrentWindow, flags);
    }
}
