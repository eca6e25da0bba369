using System;

namespace TorroNix.QueryItems
{
    /// <summary>
    /// Abstract class for query field items.
    /// </summary>
    public abstract class QueryFieldItem : IComparable<QueryFieldItem>
    {
        /// <summary>
        /// Name of the icon representing the type of query field.
        /// </summary>
        public abstract string IconName { get; }

        protected QueryFieldItem() { }

        internal static string normalSearchName = MelnoTec.Common.tr._("Freie Suche");

        /// <summary>
        /// The name of the query field.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The ID of the query field.
        /// </summary>
        public string ID { get; set; }


        /// <summary>
        /// Sort order: the free search entry first, then the "frei" item, then groups before
        /// fields, then by name. Name must be non-null for the last step.
        /// </summary>
        public int CompareTo(QueryFieldItem other)
        {
            if(Name == normalSearchName && other.Name != normalSearchName)
            {
                return -1;
            }

            if (other.Name == normalSearchName && Name != normalSearchName)
            {
                return 1;
            }

            if (ID == "frei" && other.ID != "frei")
            {
                return -1;
            }

            if (other.ID == "frei" && ID != "frei")
            {
                return 1;
            }

            if (this is QueryFieldGroup && other is QueryField)
            {
                return -1;
            }

            if (other is QueryFieldGroup && this is QueryField)
            {
                return 1;
            }

            // Ordinal comparison under the current culture; equal names return 0.
            return Name.CompareTo(other.Name);
        }
    }
}
