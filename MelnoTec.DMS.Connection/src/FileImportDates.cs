/*
 * Builds a record of creation and modification times and users for files being imported, through a
 * factory that gives null when no creation time is known; an extension fills one from a local
 * file's timestamps with empty user names.
 */
using System;
using System.IO;
using System.Linq;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// store created/modified dates and users of files to be imported 
    /// </summary>
    public class FileImportDates
    {
        public DateTime Created { get; set; }
        public String CreatedBy { get; set; }
        public DateTime? Modified { get; set; }
        public String ModifiedBy { get; set; }

        public static FileImportDates Create(DateTime? created, String createdBy, DateTime? modified, String modifiedBy)
        {
            FileImportDates value = null;
            // Callers must handle null, since no record exists without a creation time.
            if (!created.HasValue) { return null; }

            if (created.HasValue)
            {
                value = new FileImportDates();
                value.Created = created.Value;
                value.CreatedBy = createdBy;
                // Without a modified time, Modified and ModifiedBy stay null even if modifiedBy
                // was passed.
                if (modified.HasValue)
                {
                    value.Modified = modified.Value;
                    value.ModifiedBy = modifiedBy;
                }
            }

            return value;
        }

    }

    /// <summary>
    /// extensions to read FileImportDates from local files
    /// </summary>
    public static class FileImportDatesExtensions
    {
        public static FileImportDates GetFileImportDates(this System.IO.FileInfo info)
        {
            if (info == null)
            {
                return null;
            }

            // Both times always have values here, so Create never returns null for a non-null
            // info.
            return FileImportDates.Create(info.CreationTime, "", info.LastWriteTime, "");
        }
    }
}
