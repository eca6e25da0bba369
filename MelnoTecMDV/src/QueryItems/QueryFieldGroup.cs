using System.Collections.Generic;

namespace TorroNix.QueryItems
{
    /// <summary>
    /// Group of <see cref="QueryFieldItem"/>.
    /// </summary>
    /// <example>
    /// Groups can be <see cref="Category"/>, <see cref="StateCategory"/>, etc.
    /// </example>
    public class QueryFieldGroup : QueryFieldItem
    {
        private List<QueryFieldItem> children;

        public QueryFieldGroup() { }

        /// <summary>
        /// Children of the group.
        /// </summary>
        public List<QueryFieldItem> Children
        {
            get { return children; }
            set { children = value; }
        }

        public override string IconName
        {
            get
            {
                // The "frei" group is shown with the metadata field icon instead of a folder.
                if (ID == "frei")
                    return "metadatafields.png";

                return "folder.png";
            }
        }
    }
}
