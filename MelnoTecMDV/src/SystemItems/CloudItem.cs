
/*
 * Server node for a cloud connection, with a fixed cloud icon and renaming allowed.
 */
namespace TorroNix.SystemItems
{
    class CloudItem : ServerItem
    {
        public CloudItem(SystemConnection conn)
            : base(conn)
        {
            IconName = "icon_server_cloud";
        }
        protected override uint SortLevel => 200;

        public override bool CanRename => true;

        public override string LabelString {
            get {
                // The connection is locked while its user fields are read, so the check and the
                // returned value come from the same state.
                var conn = Connection;
                lock (conn)
                    if (!string.IsNullOrWhiteSpace(conn.ContentConnection?.UserDisplayName))
                        return " (" + conn.ContentConnection?.UserDisplayName + ")";
                    else if (!string.IsNullOrWhiteSpace(conn.UserName))
                        return " (" + conn.UserName + ")";

                // Empty when neither name is set or both are whitespace.
                return string.Empty;
            }
        }

        protected override string GetBaseIcon()
        {
            return "icon_server_cloud";
        }
    }
}
