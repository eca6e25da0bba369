namespace TorroNix
{
    /// <summary>Entity attributes of the user administration by their property (Id = the attribute's key).</summary>
    internal static class DmsProperty
    {
        internal sealed class Property
        {
            public Property(string id) => Id = id;

            public string Id { get; }
        }

        /// <summary>A user's home folder (the same attribute the user administration edits).</summary>
        public static readonly Property EntityHomeDir = new Property(EntityAttributeNames.GroupUserHomeDir);
    }

    /// <summary>Rules of the user administration.</summary>
    internal static class DmsMaintenance
    {
        internal static class tools
        {
            /// <summary>User names the user administration accepts (UserAuthEntityModel.CheckData checks the same).</summary>
            public const string regexAllowdeUserInput = Constants.UserManagementEmailRegex;
        }
    }
}
