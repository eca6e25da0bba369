using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    /// <summary>
    /// A link resolved to the handler that opens it (the DMS's or a plug-in's), the handler's part of
    /// the link and the link's flags; Process opens it.
    /// </summary>
    internal class ResolveLinkResult
    {
        public ResolveLinkResult(string query, ILinkHandler handler, LinkFlags flags)
        {
            Query = query;
            Handler = handler;
            Flags = flags;
        }

        /// <summary>The part of the link the handler reads (server specific).</summary>
        public string Query { get; }

        public ILinkHandler Handler { get; }

        public LinkFlags Flags { get; }

        public void Process(IParentWindow pwin, LinkOpenType type = LinkOpenType.Default) => Handler.ProcessLink(Query, type, pwin, Flags);
    }
}
