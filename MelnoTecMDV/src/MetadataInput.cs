/*
 * Holds the input state of one metadata field that may cover several values at once, one per entry
 * in MultiData. Data reads as a single value only while every entry agrees, and writing Data puts
 * the same value into every entry.
 */
namespace TorroNix
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using System.Linq.Expressions;

    using MelnoTec.Common;
    using MelnoTec.DMS.Connection;
    using MelnoTec.DMS.Connection.Types;

    internal class MetadataInput
    {
        public MetadataField Field;
        public bool Optional;
        public bool Deleted;
        public bool ArchiveMode;
        public bool ReadOnly;
        /// <summary>
        /// Starts with one empty entry so that MultiData[0] exists for Data and Uniq.
        /// </summary>
        public string[] MultiData = new string[] { string.Empty };
        public bool Continue = true;

        public string Data
        {
            get
            {
                // Mixed values read as empty, e.g. {"a", "b"} gives "", while {"a", "a"} gives
                // "a".
                if (!this.Uniq)
                    return string.Empty;

                return MultiData[0];
            }
            set
            {
                for (int i = 0; i < this.MultiData.Length; i++)
                {
                    this.MultiData[i] = value;
                }
            }
        }

        public bool Uniq
        {
            get
            {
                // Compares each entry with the first using string equality, which is
                // case-sensitive.
                return this.MultiData.All(x => x == this.MultiData[0]);
            }
        }
    }
}
