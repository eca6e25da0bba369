/*
 * Registers the account export type. A static table of field descriptors is combined by Create
 * with display name, internal name, type id, labels and icon into an ExportTypeDefinition whose
 * ExporterType is DatevAccountFormatExporter. The class also exposes field names and the type name
 * and id as public string constants.
 */
using MelnoTec.ERP.Connection;

using static MelnoTec.Common.i18n6f75;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevAccount
{
    internal class DatevAccountFormatExportType
    {
        public const string EXPORTED_AT_FIELD = "exportiert_am";
        public const string ACCOUNT_NO_FIELD = "kontonummer";
        public const string NAME_FIELD = "name";
        public const string LANGUAGE_FIELD = "language";
        public const string CONSULTANT_ID_FIELD = "Beraternummer";
        public const string CLIENT_ID_FIELD = "Mandantennummer";
        public const string FY_BEGIN_FIELD = "Beginn Wirtschaftsjahr";
        public const string LEDGER_ACCOUNT_LENGTH = "Sachkontennummernlänge";

        public const string EXPORT_TYPE_NAME = "datev_account_pro";
        /// <summary>
        /// A fixed GUID string, so the export type keeps the same id on every run.
        /// </summary>
        public const string EXPORT_TYPE_ID = "ad1d5c28-e60b-4b33-8cb6-2d2d39a52173";


        /// <summary>
        /// Eight field descriptors, static and shared by every definition that Create returns, so a
        /// runtime change to one field object shows up in all of them. The first five are required:
        /// the first, second and fifth are strings, the third is an int with no DMS field and the
        /// fourth a date. The sixth and seventh are optional strings. The last is an optional blob
        /// that allows no expression, reference or system field and is marked to show in the
        /// dialog.
        /// </summary>
        private static readonly ExportField[] ExportFields = {
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660878),
                DMSField = x7bcd4bc31939abb6.yc24984f31663b004(1633660957),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.String
            },
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660854),
                DMSField = x7bcd4bc31939abb6.yc24984f31663b004(1633660958),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.String
            },
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660830),
                DMSField = null,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Int
            },
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660837),
                DMSField = x7bcd4bc31939abb6.yc24984f31663b004(1633660959),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.DateTime
            },
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660889),
                DisplayName = x7bcd4bc31939abb6.yc24984f31663b004(1633660860),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.String
            },
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660874),
                DisplayName = x7bcd4bc31939abb6.yc24984f31663b004(1633660897),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.String
            },
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660886),
                DisplayName = x7bcd4bc31939abb6.yc24984f31663b004(1633660810),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.String
            },
            new ExportField()
            {
                Name = x7bcd4bc31939abb6.yc24984f31663b004(1633660885),
                DisplayName = x7bcd4bc31939abb6.yc24984f31663b004(1633661045),
                DMSField = x7bcd4bc31939abb6.yc24984f31663b004(1633661013),
                Optional = true,
                CanBeExpression = false,
                CanBeRef = false,
                CanBeSystemField = false,
                DataType = ERPDataType.Blob,
                ShowInDialog = true
            },
        };

        /// <summary>
        /// Builds a new definition on every call, at version 1 and with MultiExport set, pointing
        /// at the shared field array.
        /// </summary>
        public static ExportTypeDefinition Create()
        {
            return new ExportTypeDefinition
            {
                DisplayName = x7bcd4bc31939abb6.yc24984f31663b004(1633660807),
                InternalName = x7bcd4bc31939abb6.yc24984f31663b004(1633660836),
                Version = 1,
                ExportTypeId = x7bcd4bc31939abb6.yc24984f31663b004(1633660956),
                MultiExport = true,
                Fields = ExportFields,
                ExporterType = typeof(DatevAccountFormatExporter),
                FieldLabel = x7bcd4bc31939abb6.yc24984f31663b004(1633660769),
                ActionName = x7bcd4bc31939abb6.yc24984f31663b004(1633660883),
                IconName = x7bcd4bc31939abb6.yc24984f31663b004(1633661060)
            };
        }
    }
}
