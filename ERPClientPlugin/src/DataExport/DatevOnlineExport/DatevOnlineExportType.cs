/*
 * Declares the field names of the DATEV online export and builds its two export type definitions
 * from them. Most constants become the Name of an ExportField in FIELDS, and usually also its
 * DMSField, or its DMSSubField for ledger sub-fields. Each entry also states whether the field is
 * optional and whether an expression, a reference or a system field may fill it. Create pairs
 * FIELDS with DatevOnlineExporter as version 8. CreateConnect pairs CONNECT_FIELDS plus FIELDS
 * with DatevOnlineConnectExporter as version 9. Both definitions use the same additional config
 * model and control types.
 */
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnlineExport
{
    /// <summary>
    /// Defines several constants describing the DATEV online export functionality.
    /// </summary>
    internal class DatevOnlineExportType
    {
        /// <summary>
        /// AMOUNT_FIELD and LEDGER_PARTS_AMOUNT_FIELD share the string "Betrag"; one names a
        /// top-level field and the other a sub-field of the ledger collection, so a lookup by name
        /// must also know which level it is searching.
        /// </summary>
        public const string AMOUNT_FIELD = "Betrag";

        /// <summary>
        /// Its FIELDS entry is optional and uses this text as both Name and DMSField. Its DataType
        /// is Number, not one of the date types used by the other date-like entries.
        /// </summary>
        public const string EXPORTED_AT_FIELD = "Exportiert am";

        /// <summary>
        /// Its FIELDS entry differs from the others in three ways: its DMSField is the literal
        /// "file" rather than this text, all three CanBe flags are false so no mapping source can
        /// fill it, and only this entry sets ShowInDialog. Its File data type marks it as the
        /// document content.
        /// </summary>
        public const string DOCUMENT_FIELD = "Belegbild";

        /// <summary>
        /// A mandatory entry typed Date. The booking period above it is typed DateTime, so the two
        /// date fields are not interchangeable in a mapping.
        /// </summary>
        public const string INVOICE_DATE_FIELD = "Rechnungsdatum";

        /// <summary>
        /// This is one of the few FIELDS entries that sets DisplayName to its own name and gives no
        /// DMSField. It is optional.
        /// </summary>
        public const string CURRENCY_FIELD = "Währung";

        /// <summary>
        /// A mandatory Text entry that uses this text as both Name and DMSField.
        /// </summary>
        public const string INVOICE_ID_FIELD = "Rechnungsnummer";

        /// <summary>
        /// A mandatory Text entry mapped the same way as the invoice number.
        /// </summary>
        public const string TYPE_FIELD = "Typ";

        /// <summary>
        /// Used for the first entry of FIELDS. That entry is the only one typed DateTime.
        /// </summary>
        public const string BOOKING_PERIOD_FIELD = "Buchungszeitraum";

        /// <summary>
        /// A mandatory Text entry. CONNECT_FIELDS brings its own mandatory folder entries for the
        /// Connect variant, in addition to this one.
        /// </summary>
        public const string DATEV_FOLDER_FIELD = "Belegordner";

        /// <summary>
        /// The three bank fields are optional Text entries. In FIELDS they appear as IBAN, country
        /// code and then BIC, which is not the order declared here.
        /// </summary>
        public const string IBAN_FIELD = "IBAN";

        public const string SWIFT_CODE_FIELD = "BIC";

        /// <summary>
        /// Placed in FIELDS between the IBAN and the BIC entries.
        /// </summary>
        public const string BANK_COUNTRY_FIELD = "Länderkennung";

        /// <summary>
        /// An optional Text entry placed in FIELDS just before the three repository entries.
        /// </summary>
        public const string BP_NAME_FIELD = "Geschäftspartner";

        /// <summary>
        /// No FIELDS entry uses this name, so it is not offered as a mappable field by this type.
        /// </summary>
        public const string BP_CITY_FIELD = "Ort Geschäftspartner";

        /// <summary>
        /// An optional Text entry placed in FIELDS directly after the document entry.
        /// </summary>
        public const string BP_ACCOUNT_NO_FIELD = "Kontonummer Geschäftspartner";

        /// <summary>
        /// An optional entry typed Date, with this text as both Name and DMSField.
        /// </summary>
        public const string DUE_DATE_FIELD = "Fällig bis";

        /// <summary>
        /// Its FIELDS entry uses this text as Name but shows a different DisplayName, so the label
        /// in the mapping dialog does not match the stored name. It is typed Date, and it has no
        /// DMSField.
        /// </summary>
        public const string DISCOUNT_DATE_FIELD = "Skontofrist";

        /// <summary>
        /// An optional Text entry that uses this text as both Name and DMSField.
        /// </summary>
        public const string MESSAGE_FIELD = "Nachricht";

        /// <summary>
        /// DatevOnlineExporter.CreateArchive reads this field through ExportHelper.GetStringValue
        /// and trims it. It turns forward slashes into backslashes, and the result becomes the
        /// subfolder for that zip below the chosen export folder. Its FIELDS entry is optional and
        /// has no DMSField.
        /// </summary>
        public const string DIRECTORY_FIELD = "Verzeichnis";

        /// <summary>
        /// The "party_id" entry in FIELDS uses this same literal instead of the constant, so a
        /// rename here would leave that entry unchanged.
        /// </summary>
        public const string PARTY_ID_FIELD = "party_id";

        /// <summary>
        /// The "paid_at" entry in FIELDS repeats this text as literals for both Name and DMSField,
        /// so changing this constant alone does not move that field.
        /// </summary>
        public const string PAID_AT_FIELD = "paid_at";

        /// <summary>
        /// A mandatory Text entry. Unlike most names here it is a camel-case identifier rather than
        /// a label, and it serves as both Name and DMSField.
        /// </summary>
        public const string INTERNAL_INVOICE_ID_FIELD = "internalInvoiceId";

        /// <summary>
        /// No FIELDS or CONNECT_FIELDS entry uses this name, so this type offers no mapping for it.
        /// </summary>
        public const string VAT_ID_FIELD = "vat_id";

        /// <summary>
        /// These three names double as their own display names in FIELDS, so the raw text is what
        /// the user sees in the mapping dialog.
        /// </summary>
        public const string REPOSITORY_1 = "repository_1";
        public const string REPOSITORY_2 = "repository_2";
        /// <summary>
        /// All three repository entries are optional Text fields with no DMSField. They sit in
        /// FIELDS right after the business partner name.
        /// </summary>
        public const string REPOSITORY_3 = "repository_3";

        /// <summary>
        /// The last entry of FIELDS and the only Collection. It is mandatory but can only be filled
        /// by a reference, because CanBeExpression and CanBeSystemField are both false. Its Fields
        /// array lists the per-row sub-fields, each tied to a DMSSubField of the same text.
        /// </summary>
        public const string LEDGER_PARTS_FIELD = "Kontierung";
        /// <summary>
        /// Same text as AMOUNT_FIELD, and it is kept distinct only because it lives inside the
        /// Fields of the LEDGER_PARTS_FIELD entry.
        /// </summary>
        public const string LEDGER_PARTS_AMOUNT_FIELD = "Betrag";
        /// <summary>
        /// The only optional sub-field that also sets DisplayName. It is typed Date.
        /// </summary>
        public const string LEDGER_PARTS_DELIVERY_DATE_FIELD = "Leistungsdatum";
        /// <summary>
        /// An optional Text sub-field.
        /// </summary>
        public const string LEDGER_PARTS_BOOKINGTEXT_FIELD = "Buchungstext";
        /// <summary>
        /// An optional sub-field typed Text rather than Number, so its value is passed on as a
        /// string.
        /// </summary>
        public const string LEDGER_PARTS_ACCOUNT_NO_FIELD = "Gegenkonto";
        /// <summary>
        /// An optional sub-field typed Money.
        /// </summary>
        public const string LEDGER_PARTS_TAX_FIELD = "Steuer %";
        /// <summary>
        /// An optional sub-field typed Number, the only Number among the ledger sub-fields.
        /// </summary>
        public const string LEDGER_PARTS_BU_FIELD = "Buchungsschlüssel";
        /// <summary>
        /// Typed Decimal. In the Fields array it comes after the three cost entries, not in the
        /// order declared here.
        /// </summary>
        public const string LEDGER_PARTS_DISCOUNT_PERCENTAGE_FIELD = "Skonto in %";
        /// <summary>
        /// Typed Money. It is the last entry of the ledger sub-fields.
        /// </summary>
        public const string LEDGER_PARTS_DISCOUNT_AMOUNT_FIELD = "Skontobetrag";
        /// <summary>
        /// Both cost category sub-fields are optional and typed Money.
        /// </summary>
        public const string LEDGER_PARTS_COST_CATEGORY_1_FIELD = "Kostenstelle 1";
        public const string LEDGER_PARTS_COST_CATEGORY_2_FIELD = "Kostenstelle 2";
        /// <summary>
        /// An optional sub-field typed Decimal, placed in the Fields array directly after the two
        /// cost category entries.
        /// </summary>
        public const string LEDGER_PARTS_COST_AMOUNT_FIELD = "Kostenrechnung Menge";

        /// <summary>
        /// None of these three names appears in FIELDS or CONNECT_FIELDS, so they are not offered
        /// as mappable export fields by this type.
        /// </summary>
        public const string CONSULTANT_ID_FIELD = "Beraternummer";
        public const string CLIENT_ID_FIELD = "Mandantennummer";
        public const string LEDGER_ACCOUNT_LENGTH = "Sachkontennummernlänge";

        /// <summary>
        /// The name and id pairs identify the two export variants separately; Create uses the first
        /// pair and CreateConnect the second, and each pair should stay unique.
        /// </summary>
        public const string EXPORT_TYPE_NAME = "datev_online";
        public const string EXPORT_TYPE_ID = "2d0c7cd6-f57e-4f87-8922-77ecd4df8cc5";

        public const string EXPORT_TYPE_NAME_CONNECT = "datev_online_connect";
        public const string EXPORT_TYPE_ID_CONNECT = "188e111a-5906-4ff9-97c6-c88f44b9a222";

        /// <summary>
        /// Fields present only in the Connect variant; CreateConnect places them ahead of FIELDS,
        /// so they come first in that variant's field list.
        /// </summary>
        private static readonly ExportField[] CONNECT_FIELDS = new ExportField[]
        {
            new ExportField
            {
                // This entry and the next one are mandatory for the Connect variant, and a
                // configuration that lacks them is incomplete for that export.
                Name = "Dokumentenordner",
                DMSField = "doc_dir",
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = "Unterordner",
                DMSField = "sub_dir",
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = "Dateiendung",
                DMSField = null,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            }
        };

        /// <summary>
        /// Fields shared by both variants; CreateConnect reuses this very array, so any change here
        /// shows up in both exports.
        /// </summary>
        private static readonly ExportField[] FIELDS = new ExportField[]
        {
            new ExportField
            {
                // The booking period cannot be a reference or a system field and has no DMSField,
                // so it has to be supplied by an expression.
                Name = DatevOnlineExportType.BOOKING_PERIOD_FIELD,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = false,
                CanBeSystemField = false,
                DataType = MelnoTec.ERP.Connection.ERPDataType.DateTime
            },
            new ExportField
            {
                Name = DatevOnlineExportType.DATEV_FOLDER_FIELD,
                DMSField = DatevOnlineExportType.DATEV_FOLDER_FIELD,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.AMOUNT_FIELD,
                DMSField = DatevOnlineExportType.AMOUNT_FIELD,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Money
            },
            new ExportField
            {
                Name = DatevOnlineExportType.INVOICE_ID_FIELD,
                DMSField = DatevOnlineExportType.INVOICE_ID_FIELD,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.TYPE_FIELD,
                DMSField = DatevOnlineExportType.TYPE_FIELD,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.CURRENCY_FIELD,
                DisplayName = DatevOnlineExportType.CURRENCY_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.INVOICE_DATE_FIELD,
                DMSField = DatevOnlineExportType.INVOICE_DATE_FIELD,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Date
            },
            new ExportField
            {
                Name = DatevOnlineExportType.INTERNAL_INVOICE_ID_FIELD,
                DMSField = DatevOnlineExportType.INTERNAL_INVOICE_ID_FIELD,
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.DOCUMENT_FIELD,
                DMSField = "file",
                Optional = false,
                CanBeExpression = false,
                CanBeRef = false,
                CanBeSystemField = false,
                DataType = MelnoTec.ERP.Connection.ERPDataType.File,
                ShowInDialog = true
            },
            new ExportField
            {
                Name = DatevOnlineExportType.BP_ACCOUNT_NO_FIELD,
                DMSField = DatevOnlineExportType.BP_ACCOUNT_NO_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.MESSAGE_FIELD,
                DMSField = DatevOnlineExportType.MESSAGE_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.EXPORTED_AT_FIELD,
                DMSField = DatevOnlineExportType.EXPORTED_AT_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Number
            },
            new ExportField
            {
                DisplayName = "Datenversion",
                Name = "version",
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.IBAN_FIELD,
                DMSField = DatevOnlineExportType.IBAN_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.BANK_COUNTRY_FIELD,
                DMSField = DatevOnlineExportType.BANK_COUNTRY_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.SWIFT_CODE_FIELD,
                DMSField = DatevOnlineExportType.SWIFT_CODE_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                DisplayName = "DMS-Wirtschaftseinheit",
                Name = "party_id",
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                DisplayName = "Skontotage",
                Name = DatevOnlineExportType.DISCOUNT_DATE_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Date
            },
            new ExportField
            {
                Name = "source",
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                DisplayName = "Letzter Zahlungseingang",
                Name = "paid_at",
                DMSField = "paid_at",
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Date
            },
            new ExportField
            {
                Name = DatevOnlineExportType.DUE_DATE_FIELD,
                DMSField = DatevOnlineExportType.DUE_DATE_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Date
            },
            new ExportField
            {
                Name = DatevOnlineExportType.BP_NAME_FIELD,
                DMSField = DatevOnlineExportType.BP_NAME_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.REPOSITORY_1,
                DisplayName = DatevOnlineExportType.REPOSITORY_1,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.REPOSITORY_2,
                DisplayName = DatevOnlineExportType.REPOSITORY_2,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.REPOSITORY_3,
                DisplayName = DatevOnlineExportType.REPOSITORY_3,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.DIRECTORY_FIELD,
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Text
            },
            new ExportField
            {
                Name = DatevOnlineExportType.LEDGER_PARTS_FIELD,
                DMSField = DatevOnlineExportType.LEDGER_PARTS_FIELD,
                Optional = false,
                CanBeExpression = false,
                CanBeRef = true,
                CanBeSystemField = false,
                DataType = MelnoTec.ERP.Connection.ERPDataType.Collection,
                // Fields = Ledger Suballfelder
                Fields = new ExportField[]
                {
                    // Pflichtfelder für Ledger
                    new ExportField
                    {
                        // This is the only mandatory sub-field, so every ledger part needs an
                        // amount even when all of its other columns are empty.
                        Name = DatevOnlineExportType.LEDGER_PARTS_AMOUNT_FIELD,
                        Optional = false,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_AMOUNT_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Money
                    },
                    // Optionale Suballfelder
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_DELIVERY_DATE_FIELD,
                        DisplayName = DatevOnlineExportType.LEDGER_PARTS_DELIVERY_DATE_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_DELIVERY_DATE_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Date
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_BOOKINGTEXT_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_BOOKINGTEXT_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Text
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_ACCOUNT_NO_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_ACCOUNT_NO_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Text
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_TAX_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_TAX_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Money
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_BU_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_BU_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Number
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_COST_CATEGORY_1_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_COST_CATEGORY_1_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Money
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_COST_CATEGORY_2_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_COST_CATEGORY_2_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Money
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_COST_AMOUNT_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_COST_AMOUNT_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Decimal
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_DISCOUNT_PERCENTAGE_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_DISCOUNT_PERCENTAGE_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Decimal
                    },
                    new ExportField
                    {
                        Name = DatevOnlineExportType.LEDGER_PARTS_DISCOUNT_AMOUNT_FIELD,
                        Optional = true,
                        DMSSubField = DatevOnlineExportType.LEDGER_PARTS_DISCOUNT_AMOUNT_FIELD,
                        CanBeExpression = true,
                        CanBeRef = true,
                        CanBeSystemField = true,
                        DataType = MelnoTec.ERP.Connection.ERPDataType.Money
                    }
                }
            },
        };

        /// <summary>
        /// Builds the version 8 variant, which uses DatevOnlineExporter and only the shared FIELDS
        /// list.
        /// </summary>
        public static ExportTypeDefinition Create()
        {
            // MultiExport is true, so one run can carry many entities; the exporter groups them
            // into archives and writes one zip per target folder.
            return new ExportTypeDefinition
            {
                DisplayName = "DATEV Online (8.0)",
                InternalName = EXPORT_TYPE_NAME,
                Version = 8,
                ExportTypeId = EXPORT_TYPE_ID,
                MultiExport = true,
                Fields = DatevOnlineExportType.FIELDS,
                ExporterType = typeof(DatevOnlineExporter),
                FieldLabel = "Im DATEV-ONLINE-Export stehen die nachfolgenden, bereitzustellenden Daten-Felder zur Verfügung",
                ActionName = "Export ins DATEV-ONLINE-Format",
                IconName = "Icons/data-16-icon",
                AdditionalConfigModelType = typeof(DatevOnlineAdditionalConfigModel),
                AdditionalConfigControlType = typeof(DatevOnlineAdditionalConfigControl),
            };
        }

        /// <summary>
        /// Builds the version 9 Connect variant; its field set is CONNECT_FIELDS followed by
        /// FIELDS.
        /// </summary>
        public static ExportTypeDefinition CreateConnect()
        {
            // Enumerable.Union drops duplicates by ExportField equality, so a field declared in
            // both arrays could appear once or twice depending on how ExportField defines
            // equality.
            return new ExportTypeDefinition
            {
                DisplayName = "DATEV Online (9.0 Connect)",
                InternalName = EXPORT_TYPE_NAME_CONNECT,
                Version = 9,
                ExportTypeId = EXPORT_TYPE_ID_CONNECT,
                MultiExport = true,
                Fields = Enumerable.Union(CONNECT_FIELDS, FIELDS),
                ExporterType = typeof(DatevOnlineConnectExporter),
                FieldLabel = "Im DATEV-ONLINE-Export stehen die nachfolgenden, bereitzustellenden Daten-Felder zur Verfügung",
                ActionName = "Export ins DATEV-ONLINE-Format (9.0 Connect)",
                IconName = "Icons/data-16-icon",
                AdditionalConfigModelType = typeof(DatevOnlineAdditionalConfigModel),
                AdditionalConfigControlType = typeof(DatevOnlineAdditionalConfigControl),
            };
        }
    }
}
