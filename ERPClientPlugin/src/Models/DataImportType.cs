/*
 * Plain description of one kind of data import: its type and names, a filename pattern, an icon, a
 * filter, legacy and template flags, and an optional control type for extra settings. It carries
 * no logic.
 */
using MelnoTec.ERP.Util.DataImport;
using System;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class DataImportType
    {
        public DataImportType()
        {
        }

        public string ImportType { get; set; }

        public string FilenameRegex { get; set; }

        public string ImportName { get; set; }

        public bool CanCreateTemplate { get; set; }

        public bool IsLegacy { get; set; }

        public string DisplayName { get; set; }

        public string InternalName { get; set; }


        public string DisplayNameConfig { get; set; }

        public string IconName { get; set; }

        public Type AdditionalConfigControlType { get; set; }

        public string Filter { get; set; }
    }
}
