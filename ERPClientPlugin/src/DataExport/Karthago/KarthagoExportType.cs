/*
 * Defines the Karthago export type through three pieces: field-name constants, a static table of
 * ExportField descriptors built from them, and a factory that wraps that table into an
 * ExportTypeDefinition. Each descriptor states whether the field may be left out, its declared
 * data type, and which sources may fill it: expression, reference or system field. The booking
 * columns sit as nested descriptors under one EntityObject field. KarthagoExporter is named as the
 * definition's ExporterType and reads every value back by these same constants, so a key here and
 * its lookup there stay in step.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Karthago
{
    /// <summary>
    /// Holds no instance state: only constants, the shared static descriptor table and the static
    /// Create factory.
    /// </summary>
    internal class KarthagoExportType
    {
        /// <summary>
        /// Header field keys. Each string is the Name of one entry in exportFields and also the key
        /// KarthagoExporter passes to ExportHelper when filling a KarthagoLedger, so changing a
        /// value changes both the configured field and the lookup.
        /// </summary>
        public const string DOCUMENT_FIELD = "document";
        /// <summary>
        /// The exporter turns the mandant and year values into folder names, with the year folder
        /// outermost and the mandant folder inside it.
        /// </summary>
        public const string MANDANT_FIELD = "mandant";
        public const string YEAR_FIELD = "year";
        public const string RE_NR_FIELD = "re_nr";
        /// <summary>
        /// Tied to StandardDMSFields.DocDate and read by the exporter as a nullable DateTime.
        /// </summary>
        public const string DATE_FIELD = "date";
        public const string CLIENT_ID_FIELD = "client_id";
        /// <summary>
        /// Tied to StandardDMSFields.Creditor and read by the exporter as a nullable int.
        /// </summary>
        public const string KREDITOR_FIELD = "kreditor";
        public const string BANK_ACCOUNT_FIELD = "bank_account";
        public const string OBJECT_ID_FIELD = "object_id";
        public const string DESCRIPTION_FIELD = "description";
        public const string AMOUNT_NETTO_FIELD = "netto";
        public const string AMOUNT_TAX_FIELD = "tax";
        /// <summary>
        /// Only the gross amount is tied to a DMS field (StandardDMSFields.Amount). Net and tax are
        /// read on their own, and no code checks their sum against it.
        /// </summary>
        public const string AMOUNT_BRUTTO_FIELD = "brutto";
        public const string SKONTO_DAYS_FIELD = "skonto_days";
        public const string SKONTO_PERCENTAGE_FIELD = "skonto_percentage";
        public const string VALUTA_FIELD = "valuta";
        public const string WARRANTY_END_FIELD = "warranty_end";
        public const string REFERENCE_FIELD = "reference";
        public const string FACTUAL_ACCURATE_FIELD = "fac_acc";
        public const string CALULATION_ACCURATE_FIELD = "calc_acc";
        /// <summary>
        /// The exporter uses this value as the base name of the XML and document files it writes
        /// and as a prefix in its error messages; it is also tied to StandardDMSFields.DocNr.
        /// </summary>
        public const string INVOICE_ID_FIELD = "invoice_id";
        /// <summary>
        /// Returned by KarthagoExporter.ExportedAtField. It is the only entry with ShowInDialog
        /// set, and like DOCUMENT_FIELD it cannot be filled by an expression, reference or system
        /// field.
        /// </summary>
        public const string EXPORTED_AT_FIELD = "exported_at";

        /// <summary>
        /// Key of the single EntityObject field that holds the list of bookings; the constants
        /// after it name its sub-fields, which are read once per booking entry.
        /// </summary>
        public const string BOOKING_FIELDS = "bookings";
        public const string BOOKING_NETTO_FIELD = "booking_netto";
        public const string BOOKING_TAX_ID_FIELD = "booking_tax_id";
        public const string BOOKING_ACCOUNT_NO_FIELD = "booking_account_no";
        public const string BOOKING_BOOKINGTEXT_FIELD = "booking_bookingtext";
        public const string BOOKING_BILLING_CIRCLE_FIELD = "booking_billing_circle";
        public const string BOOKING_TENANT_ID_FIELD = "booking_tenant";
        public const string BOOKING_VALID_FROM_FIELD = "booking_valid_from";
        public const string BOOKING_VALID_UNIL_FIELD = "booking_valid_unitl";
        public const string BOOKING_COST_ID_FIELD = "booking_cost_id";
        public const string BOOKING_PERFORMANCE_DATE_FIELD = "booking_performance_date";
        public const string BOOKING_LOAN_PART_FIELD = "booking_loan_part";
        public const string BOOKING_HD_TYPE_FIELD = "booking_hd_type";

        /// <summary>
        /// Set as ExportTypeDefinition.InternalName by Create.
        /// </summary>
        public const string EXPORT_TYPE_NAME = "karthago";
        /// <summary>
        /// Fixed identifier returned as ExportTypeId by every Create call, so every definition
        /// instance names the same export type.
        /// </summary>
        public const string EXPORT_TYPE_ID = "9012db1c-67ad-4cf5-9520-d58a2c07967b";

        /// <summary>
        /// Static table shared by every definition that Create returns. DOCUMENT_FIELD and
        /// BOOKING_FIELDS are the only required entries. The document is a URI that cannot come
        /// from an expression, reference or system field, and the bookings field can only come from
        /// a reference. Every other header and booking field is optional and may come from any of
        /// those sources. DMSField and DMSSubField tie some entries to standard DMS fields and
        /// sub-fields, and the nested Fields array defines the booking columns.
        /// </summary>
        private static readonly ExportField[] exportFields = new ExportField[]
        {
            new ExportField {Name = DOCUMENT_FIELD, Optional=false, CanBeExpression=false, CanBeRef=false, CanBeSystemField=false, DataType=ERPDataType.URI},
            new ExportField {Name = MANDANT_FIELD, DisplayName=Common.tr._("Mandant"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
            new ExportField {Name = YEAR_FIELD, DisplayName=Common.tr._("Year"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
            new ExportField {Name = RE_NR_FIELD, DisplayName=Common.tr._("Re-Nr."), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
            new ExportField {Name = DATE_FIELD, DMSField=StandardDMSFields.DocDate, DisplayName=Common.tr._("Date"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DateValue},
            new ExportField {Name = CLIENT_ID_FIELD, DisplayName=Common.tr._("Customer number"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
            new ExportField {Name = KREDITOR_FIELD, DisplayName=Common.tr._("Kreditor"), DMSField=StandardDMSFields.Creditor, Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.IntegerValue},
            new ExportField {Name = BANK_ACCOUNT_FIELD, DisplayName=Common.tr._("Bank account"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.IntegerValue},
            new ExportField {Name = OBJECT_ID_FIELD, DisplayName=Common.tr._("ObjectID"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.IntegerValue},
            new ExportField {Name = DESCRIPTION_FIELD, DisplayName=Common.tr._("Description"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
            new ExportField {Name = AMOUNT_NETTO_FIELD, DisplayName=Common.tr._("Net amount"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DoubleValue},
            new ExportField {Name = AMOUNT_TAX_FIELD, DisplayName=Common.tr._("Tax"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DoubleValue},
            new ExportField {Name = AMOUNT_BRUTTO_FIELD, DMSField=StandardDMSFields.Amount, DisplayName=Common.tr._("Amount"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DoubleValue},
            new ExportField {Name = SKONTO_DAYS_FIELD, DisplayName=Common.tr._("Discount days"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.IntegerValue},
            new ExportField {Name = SKONTO_PERCENTAGE_FIELD, DisplayName=Common.tr._("Discount percentage"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DoubleValue},
            new ExportField {Name = VALUTA_FIELD, DisplayName=Common.tr._("Value Date"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DateValue},
            new ExportField {Name = WARRANTY_END_FIELD, DisplayName=Common.tr._("Maintenance contract duration"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DateValue},
            new ExportField {Name = REFERENCE_FIELD, DisplayName=Common.tr._("Reference"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
            new ExportField {Name = FACTUAL_ACCURATE_FIELD, DisplayName=Common.tr._("Factual accurate"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.BooleanValue},
            new ExportField {Name = CALULATION_ACCURATE_FIELD, DisplayName=Common.tr._("Calculation accurate"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.BooleanValue},
            new ExportField {Name = INVOICE_ID_FIELD, DisplayName=Common.tr._("Invoice ID"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue, DMSField=StandardDMSFields.DocNr}, 
            new ExportField {Name = EXPORTED_AT_FIELD, DisplayName=Common.tr._("Exported At"), DMSField = StandardDMSFields.SingleExportedAt, Optional = true, CanBeExpression=false, CanBeRef=false, CanBeSystemField=false, DataType=ERPDataType.DateValue, ShowInDialog=true},
            new ExportField
            {
                Name = BOOKING_FIELDS,
                DMSField=StandardDMSFields.InvoiceBookingKarthago,
                Optional = false, CanBeExpression=false, CanBeRef=true, CanBeSystemField=false, DataType=ERPDataType.EntityObject,
                Fields = new []
                {
                    new ExportField {Name = BOOKING_NETTO_FIELD, DMSSubField=StandardDMSSubFields.InvoiceBookingNetAmountKarthago, DisplayName=Common.tr._("Amount"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DoubleValue},
                    new ExportField {Name = BOOKING_TAX_ID_FIELD, DisplayName=Common.tr._("Client-ID"), DMSSubField=StandardDMSSubFields.InvoiceBookingTaxTypeIdKarthago, Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.IntegerValue},
                    new ExportField {Name = BOOKING_ACCOUNT_NO_FIELD, DMSSubField=StandardDMSSubFields.InvoiceBookingAccountNoKarthago, DisplayName=Common.tr._("Account no"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.IntegerValue},
                    new ExportField {Name = BOOKING_BOOKINGTEXT_FIELD, DMSSubField=StandardDMSSubFields.InvoiceBookingText, DisplayName=Common.tr._("Booking Text"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
                    new ExportField {Name = BOOKING_BILLING_CIRCLE_FIELD, DisplayName=Common.tr._("Business range"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
                    new ExportField {Name = BOOKING_TENANT_ID_FIELD, DisplayName=Common.tr._("Tenant-ID"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
                    new ExportField {Name = BOOKING_VALID_FROM_FIELD, DisplayName=Common.tr._("Valid from"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DateValue},
                    new ExportField {Name = BOOKING_VALID_UNIL_FIELD, DisplayName=Common.tr._("Valid until"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DateValue},
                    new ExportField {Name = BOOKING_COST_ID_FIELD, DisplayName=Common.tr._("Cost id"), DMSSubField=StandardDMSSubFields.InvoiceBookingCostIdKarthago, Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.IntegerValue},
                    new ExportField {Name = BOOKING_PERFORMANCE_DATE_FIELD, DMSSubField=StandardDMSSubFields.InvoiceBookingPerformanceDateKarthago, DisplayName=Common.tr._("Performance Date"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DateValue},
                    new ExportField {Name = BOOKING_LOAN_PART_FIELD, DisplayName=Common.tr._("Loan part"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.DoubleValue},
                    new ExportField {Name = BOOKING_HD_TYPE_FIELD, DisplayName=Common.tr._("HD-Type"), Optional = true, CanBeExpression=true, CanBeRef=true, CanBeSystemField=true, DataType=ERPDataType.StringValue},
                }
            }
        };

        /// <summary>
        /// Builds a new ExportTypeDefinition on each call, pointing at the shared exportFields
        /// table and naming KarthagoExporter as the class that runs the export.
        /// </summary>
        public static ExportTypeDefinition Create()
        {
            // Version 1 is the highest version KarthagoExporter.DoExport accepts, and
            // configurations with a higher version are refused there. MultiExport matches
            // DoExport, which loops over all export entities in one run.
            return new ExportTypeDefinition
            {
                DisplayName = Common.tr._("Karthago Exporter"),
                InternalName = EXPORT_TYPE_NAME,
                Version = 1,
                ExportTypeId = EXPORT_TYPE_ID,
                MultiExport = true,
                Fields = exportFields,
                ExporterType = typeof(KarthagoExporter),
                FieldLabel = Common.tr._("Export Content"),
                ActionName = "Export Karthago Accounting Files",
                IconName = "AccountingIcon.ico"
            };
        }
    }
}
