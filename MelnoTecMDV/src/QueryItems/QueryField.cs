using System;
using System.Linq;

namespace TorroNix.QueryItems
{
    /// <summary>
    /// Field of the query. Corresponds to a DMS Metadata Field.
    /// </summary>
    public class QueryField: QueryFieldItem
    {
        private string config;
        private string type;
        private bool isEnabled = true;

        public QueryField() { }

        /// <summary>
        /// Xml serialized <see cref="FieldManagement.Models.FieldConfig"/>.
        /// </summary>
        public string Config
        {
            get { return config; }
            set { config = value; }
        }

        /// <summary>
        /// Type of Metadata from <see cref="DMSMetadataType"/>.
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set => isEnabled = value;
        }

        public override string IconName
        {
            get
            {
                // Without an ID the field stands for free text search rather than a metadata
                // field.
                if (String.IsNullOrEmpty(ID))
                    return "freetext.png";

                return "metadatafield.png";
            }
        }
    }
}
