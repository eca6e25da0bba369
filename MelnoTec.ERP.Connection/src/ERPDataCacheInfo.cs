namespace MelnoTec.ERP.Connection {
    using System;
    using System.Collections.Generic;
    using MelnoTec.Common.Base;

    /// <summary>
    /// Describes a table cache and when its data last changed.
    /// </summary>
    public class ERPDataCacheInfo : BindableClass {
        /// <summary>
        /// Gets or sets the cache ref id.
        /// </summary>
        public int CacheRefId {
            get {
                return this.GetProperty<int>(nameof(CacheRefId));
            }

            set {
                this.SetProperty(value, nameof(CacheRefId));
            }
        }

        /// <summary>
        /// Gets or sets the last data change date.
        /// </summary>
        public DateTime LastDataChange {
            // A DateTime's Kind is not fixed here, so compare values from the same source.
            get {
                return this.GetProperty<DateTime>(nameof(LastDataChange));
            }

            set {
                this.SetProperty(value, nameof(LastDataChange));
            }
        }

        /// <summary>
        /// Gets or sets the columns available in the table cache.
        /// </summary>
        public ERPDataCacheColumn[] Columns {
            get {
                return this.GetProperty<ERPDataCacheColumn[]>(nameof(Columns));
            }

            set {
                this.SetProperty(value, nameof(Columns));
            }
        }

        /// <summary>
        /// Gets or sets the view mapping from column names to view names.
        /// </summary>
        public Dictionary<string, string> ViewMapping {
            // Read through GetProperty, so it can be null when never set. Changing entries inside
            // it raises no notification.
            get {
                return this.GetProperty<Dictionary<string, string>>(nameof(ViewMapping));
            }

            set {
                this.SetProperty(value, nameof(ViewMapping));
            }
        }

        /// <summary>
        /// Gets or sets the view filter.
        /// </summary>
        public string ViewFilter {
            get {
                return this.GetProperty<string>(nameof(ViewFilter));
            }

            set {
                this.SetProperty(value, nameof(ViewFilter));
            }
        }
    }
}
