using TorroNix.QueryItems;
using System;
using System.ComponentModel;

namespace TorroNix.QueryItems
{
    using QueryItems;

    /// <summary>
    /// The model for the end of the group.
    /// </summary>
    internal class QueryGroupEndModel : QuerySon, INotifyPropertyChanged
    {
        /// <summary>
        /// The parent of the group.
        /// </summary>
        private QueryGroupModel m_parent;

        public QueryGroupEndModel(QueryGroupModel parent)
        {
            this.m_parent = parent;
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

        /// <inheritdoc/>
        public string Type
        {
            get
            {
                return "End";
            }
        }

        /// <inheritdoc/>
        public int Offset
        {
            get
            {
                // The end marker is indented like its group's children, so Offset and LineOffset
                // are both the parent's ChildOffset.
                return this.Parent.ChildOffset;
            }
        }

        /// <inheritdoc/>
        public int LineOffset
        {
            get
            {
                return this.Parent.ChildOffset;
            }
        }
        /// <summary>
        /// The parent of the group.
        /// </summary>
        public QueryGroupModel Parent
        {
            get
            {
                return this.m_parent;
            }

            set
            {
                // Changing the parent changes both derived offsets, so their notifications are
                // raised as well.
                this.m_parent = value;
                this.OnPropertyChanged("Parent");
                this.OnPropertyChanged("Offset");
                this.OnPropertyChanged("LineOffset");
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
