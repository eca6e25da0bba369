/*
 * Holds one group line of the query editor: its AND/OR operator, the translated labels for
 * choosing it, and a link to the enclosing group. Indentation is worked out on each read rather
 * than stored: OwnOffset walks up the Parent chain, and every level adds the static
 * AddtitionalOffset shared by all groups. Changing Parent raises change notifications so that
 * bound views read the offsets again.
 */
using TorroNix.QueryItems;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TorroNix.QueryItems
{
    using QueryItems;

    /// <summary>
    /// The model of the group.
    /// </summary>
    internal class QueryGroupModel : QuerySon, INotifyPropertyChanged
    {
        /// <summary>
        /// Null for a top-level group; the offset chain stops here and yields 0.
        /// </summary>
        private QueryGroupModel m_Parent;
        private QueryGroup.Operation m_op;
        private Dictionary<QueryGroup.Operation, string> m_operators;
        /// <summary>
        /// Static version for <see cref="AddtitionalOffset"/>.
        /// </summary>
        private static int m_additional_offset;

        /// <summary>
        /// Assigns through the Parent property rather than the field, so the same notification path
        /// runs as for a later SetParent.
        /// </summary>
        public QueryGroupModel(QueryGroupModel parent)
        {
            this.Parent = parent;
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify on change of a property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The parent of the group.
        /// </summary>
        public QueryGroupModel Parent
        {
            get
            {
                return this.m_Parent;
            }

            set
            {
                this.m_Parent = value;
                this.OnPropertyChanged("OwnOffset");
                this.OnPropertyChanged("Offset");
                this.OnPropertyChanged("Parent");
            }
        }

        /// <inheritdoc/>
        public string Type
        {
            get
            {
                return "Grp";
            }
        }

        /// <summary>
        /// The operator of the grou.
        /// </summary>
        public QueryGroup.Operation Op
        {
            get
            {
                return this.m_op;
            }

            set
            {
                this.m_op = value;
                this.OnPropertyChanged("Op");
            }
        }

        /// <summary>
        /// The allowed operators.
        /// </summary>
        public Dictionary<QueryGroup.Operation, string> Operators
        {
            get
            {
                // Built on first read and then reused, so each instance holds one dictionary with
                // exactly two entries, AND and OR, mapped to their translated labels.
                if (this.m_operators == null)
                {
                    this.m_operators = new Dictionary<QueryGroup.Operation, string>();
                    this.m_operators.Add(QueryGroup.Operation.AND, MelnoTec.Common.tr._("Und"));
                    this.m_operators.Add(QueryGroup.Operation.OR, MelnoTec.Common.tr._("Oder"));
                }

                return this.m_operators;
            }
        }

        /// <summary>
        /// How much offset to add onto the normal one.
        /// </summary>
        public static int AddtitionalOffset
        {
            // Shared by all instances; setting it raises no notification, so offsets that are
            // already bound keep their old value until they are read again.
            get { return m_additional_offset; }
            set { m_additional_offset = value; }
        }

        /// <inheritdoc/>
        public int OwnOffset
        {
            get
            {
                // Example with AddtitionalOffset 20: a top-level group has OwnOffset 0 and
                // ChildOffset 20; a group inside it gets 20 and 40; one level deeper gets 40 and
                // 60.
                if (this.Parent != null)
                {
                    return this.Parent.ChildOffset;
                }

                return 0;
            }
        }

        /// <inheritdoc/>
        public int ChildOffset
        {
            get
            {
                return this.OwnOffset + AddtitionalOffset;
            }
        }

        /// <inheritdoc/>
        public QueryGroupModel GetParent()
        {
            return this.Parent;
        }

        public void SetParent(QueryGroupModel qgm)
        {
            this.Parent = qgm;
        }
    }
}
