namespace TorroNix.SystemItems
{
    /// <summary>
    /// Root item of a local PAC archive connection.
    /// </summary>
    class PACItem : ServerItem
    {
        public PACItem(SystemConnection conn)
            : base(conn)
        {
        }

        protected override string GetBaseIcon()
        {
            return "icon_pac";
        }
    }
}
