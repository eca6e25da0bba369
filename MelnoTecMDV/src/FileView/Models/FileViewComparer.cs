namespace TorroNix.FileView.Models
{
    internal class FileViewComparer
    {
        /// <summary>
        /// What a file view column sorts by.
        /// </summary>
        public enum SortBy
        {
            /// <summary>
            /// The numbers follow member order; append new members if the values are stored.
            /// </summary>
            Name,
            Type,
            Size,
            State,
            Version,
            Created,
            CreatedBy,
            Modified,
            ModifiedBy,
            Imported,
            ImportedBy,
            Archived,
            ArchivedBy,
            ArchiveSpan,
            ArchiveRemaining,
            Expires,
            PdfAttachment,
            Field,
        }
    }
}
