/*
 * Maps import type keys to their static descriptions and to editor models. SUPPORTED_TYPES is the
 * list that IsTypeSupported and GetImportType search, while GetModelForType checks that list first
 * and then picks a model class in its own switch, so a new import type needs both an entry here
 * and a matching case there. Every lookup lowercases the caller's string before comparing, so keys
 * match in any case.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Views.Mgmt;
using MelnoTec.ERP.Connection;
using System;
using System.Linq;
using static MelnoTec.Common.tr;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    static class ImportModelFactory
    {
        /// <summary>
        /// All ImportType keys are written in lower case, which the ToLower comparisons below
        /// depend on. Only the generic CSV entry allows template creation and supplies an extra
        /// configuration control, and only the DATEV legacy entry sets IsLegacy.
        /// </summary>
        public static readonly DataImportType[] SUPPORTED_TYPES = 
        {
            new DataImportType
            {
                // In this entry and the ones below, FilenameRegex needs at least one character, a
                // dot and then cfg in any case, so Import.CFG matches. Filter follows the
                // description|pattern format of file dialogs.
                ImportType = "llgenericcsv",
                ImportName = _("CSV-Datei im generischen Format"),
                FilenameRegex = ".+\\.(?i)(cfg)",
                CanCreateTemplate = true,
                IsLegacy = false,
                InternalName = "configimport_generic",
                DisplayName = _("CSV-Import im generischen Format"),
                DisplayNameConfig = _("CSV-Datei im generischen Format"),
                IconName = "config",
                Filter = _("Alle unterstützten Dateien (*.cfg)|*.cfg"),
                AdditionalConfigControlType = typeof(EditCSVImportControl)
            },
            new DataImportType
            {
                ImportType = "datevbpimport",
                FilenameRegex = ".+\\.(?i)(cfg)",
                CanCreateTemplate = false,
                IsLegacy = false,
                ImportName = _("Debitorenimport aus DATEV-CSV"),
                InternalName = "configimport_generic",
                DisplayName = _("Debitorenimport aus DATEV-CSV"),
                DisplayNameConfig = _("Debitorenimport aus DATEV-CSV"),
                IconName = "config",
                Filter = _("Alle unterstützten Dateien (*.cfg)|*.cfg")
            },
            new DataImportType
            {
                ImportType = "datevbpimportlegacy",
                FilenameRegex = ".+\\.(?i)(cfg)",
                CanCreateTemplate = false,
                IsLegacy = true,
                ImportName = _("Debitorenimport aus DATEV-CSV im Legacy-Format"),
                InternalName = "configimport_generic",
                DisplayName = _("Debitorenimport aus DATEV-CSV"),
                DisplayNameConfig = _("Debitorenimport aus DATEV-CSV"),
                IconName = "config",
                Filter = _("Alle unterstützten Dateien (*.cfg)|*.cfg")
            },
            new DataImportType
            {
                ImportType = "datevphplugin",
                FilenameRegex = ".+\\.(?i)(cfg)",
                CanCreateTemplate = false,
                IsLegacy = false,
                ImportName = _("DATEV-Konten-Import"),
                InternalName = "configimport_generic",
                DisplayName = _("DATEV-Konten-Import"),
                DisplayNameConfig = _("DATEV-Konten-Import"),
                IconName = "config",
                Filter = _("Alle unterstützten Dateien (*.cfg)|*.cfg")
            },
            new DataImportType
            {
                ImportType = "llvcfplugin",
                FilenameRegex = ".+\\.(?i)(cfg)",
                CanCreateTemplate = false,
                IsLegacy = false,
                ImportName = _("RenlarelVcfPlugin"),
                InternalName = "configimport_vcf",
                DisplayName = _("VCF-Import PelvoNo"),
                DisplayNameConfig = _("RenlarelVcfPlugin"),
                IconName = "AddressBook",
                Filter = _("VCF Kontaktdatei (*.cfg)|*.cfg")
            }
        };


        /// <summary>
        /// Creates a new editor model for a type key. For example, "LLGenericCSV" passes the
        /// support check, lowercases to llgenericcsv and yields GenericCsvImportModel(cfg, true).
        /// Only the generic CSV and VCF models receive cfg; the three DATEV models are built
        /// without arguments. A null type throws from ToLower inside IsTypeSupported.
        /// </summary>
        public static ImportModelBase GetModelForType(
            string type,
            string cfg = null,
            ERPConnection conn = null)
        {
            // Unknown keys fail here with the translated message before the switch runs.
            if (!IsTypeSupported(type))
            {
                throw new Exception(_("Konfigurationstyp {0} wird nicht unterstützt", type));
            }

            switch (type.ToLower())
            {
                case "llgenericcsv":
                    return new GenericCsvImportModel(cfg, true);
                case "llvcfplugin":
                    { 
                        return new VcfImportModel(cfg);
                    }
                case "datevphplugin":
                    {
                        return new DatevAccountImportModel();
                    }
                case "datevbpimport":
                    {
                        return new DatevBPImportModel();
                    }
                case "datevbpimportlegacy":
                    {
                        return new DatevBPLegacyImportModel();
                    }
                // Reached only if SUPPORTED_TYPES gains a key that has no case above.
                default:
                    throw new Exception(_("Konfigurationstyp {0} wird nicht unterstützt", type));
            }
        }

        /// <summary>
        /// Returns null when no entry matches; a null type throws from ToLower.
        /// </summary>
        public static DataImportType GetImportType(string type)
        {
            return SUPPORTED_TYPES.FirstOrDefault(a => a.ImportType == type.ToLower());
        }

        public static bool IsTypeSupported(string type)
        {
            return SUPPORTED_TYPES.Any(a => a.ImportType == type.ToLower());
        }
    }
}
