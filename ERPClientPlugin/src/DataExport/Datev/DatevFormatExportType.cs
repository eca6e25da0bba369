/*
 * Describes the Datev export to the host. String constants name each field, and a static
 * ExportField array built from them lists the top-level fields in order, with the ledger-part
 * columns nested inside one grouped-list field. Create packs that array into an
 * ExportTypeDefinition, together with DatevFormatExporter as the exporter and
 * DatevAdditionalConfigModel and DatevAdditionalConfigControl as the editor for the extra
 * settings. Top-level entries take their source through DMSField, while the nested ledger-part
 * entries take theirs through DMSSubField. Create needs no prior setup, because the static array
 * is initialized before the method first runs.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    /// <summary>
    /// Field catalogue and type definition for the Datev export. The constant values are the German
    /// field names used as Name, DMSField or DMSSubField, so renaming a value changes how fields
    /// are matched.
    /// </summary>
    internal class DatevFormatExportType
    {
		/// <summary>
		/// Used as a required top-level DOUBLE field whose DMS source is RBINV_BRUTTO_VALUE rather
		/// than its own name. LEDGER_PARTS_AMOUNT_FIELD is an alias of this constant, so changing
		/// this text renames both the top-level field and the ledger-part sub-field.
		/// </summary>
		public const string AMOUNT_FIELD = "Betrag";
		/// <summary>
		/// The required top-level field named with this text is filled from WF_ARCHIVE_DATE and is
		/// typed STRING, not DATE, so any date formatting is left to the source value or an
		/// expression.
		/// </summary>
		public const string EXPORTED_AT_FIELD = "Exportiert am";
		/// <summary>
		/// Its field entry sets DMSField to null explicitly, so this required DATE field gets no
		/// default DMS source and has to be mapped by the user, for example through an expression
		/// or a reference.
		/// </summary>
		public const string INVOICE_DATE_FIELD = "Rechnungsdatum";
		/// <summary>
		/// The required TEXT field with this name reads its default value from RBINV_CURRENCY.
		/// </summary>
		public const string CURRENCY_FIELD = "Währung";
		/// <summary>
		/// Optional TEXT field that uses this same text as its DMS source, so a DMS field with
		/// exactly this name is picked up by default.
		/// </summary>
		public const string INVOICE_ID_FIELD = "Rechnungsnummer";
		/// <summary>
		/// Optional TEXT field that, like the invoice number, defaults to a DMS field of the same
		/// name.
		/// </summary>
		public const string INVOICE_FIELD_2 = "Belegfeld2";
		/// <summary>
		/// Optional STRING field that defaults to a DMS field of the same name.
		/// </summary>
		public const string TYPE_FIELD = "Typ";
		/// <summary>
		/// The field entry for this name sets no DMSField, so this required BOOLEAN field starts
		/// without a source and has to be mapped when the export is configured.
		/// </summary>
		public const string IS_INCOMING_INVOICE = "Kreditorenrechnung";
		/// <summary>
		/// Optional DATE field that defaults to a DMS field of the same name.
		/// </summary>
		public const string RECEIVE_DATE = "Eingangsdatum";
		/// <summary>
		/// Optional STRING field that defaults to a DMS field of the same name.
		/// </summary>
		public const string BP_ACCOUNT_NO_FIELD = "Kontonummer Geschäftspartner";
		/// <summary>
		/// Names the single GROUPED_LIST field of the export. It is required, cannot be an
		/// expression, reference or system field, and is shown in the dialog, and its Fields array
		/// holds every ledger-part sub-field, so the sub-fields are mapped per row of this list.
		/// </summary>
		public const string LEDGER_PARTS_FIELD = "Kontierung";
		/// <summary>
		/// The ledger-part amount uses the same name as the top-level amount. The two are kept
		/// apart only by their position, top level versus sub-field of the ledger parts field.
		/// </summary>
		public const string LEDGER_PARTS_AMOUNT_FIELD = AMOUNT_FIELD;
		/// <summary>
		/// Optional STRING sub-field of the ledger parts, sourced from a DMS sub-field of the same
		/// name.
		/// </summary>
		public const string LEDGER_PARTS_BOOKINGTEXT_FIELD = "Buchungstext";
		/// <summary>
		/// This older name is still used as the DMS sub-field source for the ledger account number,
		/// while the export field itself is named with LEDGER_PARTS_ACCOUNT_NO_FIELD.
		/// </summary>
		public const string LEDGER_PARTS_ACCOUNT_NO_FIELD_OLD = "Gegenkonto";
		/// <summary>
		/// Export name of the ledger account sub-field. Its source is
		/// LEDGER_PARTS_ACCOUNT_NO_FIELD_OLD, so renaming this constant changes only the exported
		/// name and leaves the DMS mapping unchanged.
		/// </summary>
		public const string LEDGER_PARTS_ACCOUNT_NO_FIELD = "Sachkonto";
		/// <summary>
		/// Last sub-field in the ledger parts list. It is optional, typed TEXT, and sourced from a
		/// DMS sub-field of the same name.
		/// </summary>
		public const string LEDGER_PARTS_BU_FIELD = "Buchungsschlüssel";
		/// <summary>
		/// Optional DOUBLE sub-field of the ledger parts, read from a DMS sub-field of the same
		/// name.
		/// </summary>
		public const string LEDGER_PARTS_DISCOUNT_AMOUNT_FIELD = "Skontobetrag";
		/// <summary>
		/// Optional DATE sub-field of the ledger parts, read from a DMS sub-field of the same name.
		/// </summary>
		public const string LEDGER_PARTS_PERFORMANCE_DATE_FIELD = "Leistungsdatum";
		/// <summary>
		/// First entry of the field list. It is required, typed STRING, and defaults to a DMS field
		/// of the same name.
		/// </summary>
		public const string CONSULTANT_ID_FIELD = "Beraternummer";
		// DMS fields offered for the business partner export's header values.
		public const string BEZ_BERATERNR_FIELD = "BEZ_BERATERNR";
		/// <summary>
		/// Like BEZ_BERATERNR_FIELD, this value is an upper-case identifier rather than a German
		/// label.
		/// </summary>
		public const string BEZ_MANDANTENNR_FIELD = "BEZ_MANDANTENNR";
		/// <summary>
		/// Also an upper-case identifier in the same form as the two constants above.
		/// </summary>
		public const string BEZ_KONTENRLAENGE_FIELD = "BEZ_KONTENRLAENGE";
		/// <summary>
		/// Required STRING field that defaults to a DMS field of the same name.
		/// </summary>
		public const string CLIENT_ID_FIELD = "Mandantennummer";
		/// <summary>
		/// Optional DATE field that defaults to a DMS field of the same name.
		/// </summary>
		public const string FY_BEGIN_FIELD = "Beginn Wirtschaftsjahr";
		/// <summary>
		/// Required field that is typed TEXT although its name refers to a length, so the number is
		/// passed through as text and not checked as a numeric value here.
		/// </summary>
		public const string LEDGER_ACCOUNT_LENGTH = "Sachkontennummernlänge";
		/// <summary>
		/// Required STRING field. Its entry also sets DisplayName to a literal with the same text,
		/// so renaming this constant would not change the label shown to the user.
		/// </summary>
		public const string BATCH_BEGIN_FIELD = "Beginn Rechnungsstapel";
		/// <summary>
		/// Optional counterpart to the batch begin field, with the same separate literal
		/// DisplayName.
		/// </summary>
		public const string BATCH_END_FIELD = "Ende Rechnungsstapel";
		/// <summary>
		/// Optional STRING field that defaults to a DMS field of the same name.
		/// </summary>
		public const string BATCH_NAME_FIELD = "Name Rechnungsstapel";
		/// <summary>
		/// Optional TEXT field with no DMSField set, so it is empty unless the user maps it.
		/// </summary>
		public const string INITIALS_FIELD = "Diktatkürzel";
		/// <summary>
		/// Used as a ledger-part sub-field and not at the top level. It is the only sub-field that
		/// sets DisplayName, which equals its name, and it is sourced from a DMS sub-field of the
		/// same name.
		/// </summary>
		public const string EU_STATE_VAT_ID_FIELD = "EU-Mitgliedstaat u.USt-IdNr.";
		/// <summary>
		/// The top-level LONG field with this name sets DisplayName to "JK", so the label shown
		/// differs from this name. It has no default DMS source.
		/// </summary>
		public const string ASSESMENT_YEAR_FIELD = "Veranlagungsjahr";
		/// <summary>
		/// Optional INT sub-field of the ledger parts, sourced from a DMS sub-field of the same
		/// name.
		/// </summary>
		public const string KOST_1_FIELD = "Kostenstelle 1";
		/// <summary>
		/// Same as the first cost-centre sub-field: an optional INT read from a DMS sub-field of
		/// the same name.
		/// </summary>
		public const string KOST_2_FIELD = "Kostenstelle 2";
		/// <summary>
		/// Optional DOUBLE sub-field of the ledger parts, placed just before the BU sub-field in
		/// the list.
		/// </summary>
		public const string KOST_AMOUNT = "Kostenrechnung Menge";
		public const string KOST_DATE = "Kostenrechnung Datum";
		/// <summary>
		/// These names are lower-case identifiers rather than German labels, unlike the constants
		/// above.
		/// </summary>
		public const string DOC_LINK_FIELD = "belegbild";
        /// <summary>
        /// This level field and the following doc upload fields, together with DOC_NAME_FIELD, are
        /// optional top-level entries typed INT. Each uses its own name as DisplayName and sets no
        /// DMSField, so they stay unset unless mapped.
        /// </summary>
        public const string DOC_UPLOAD_LEVEL_1_FIELD = "doc_upload_level_1";
        /// <summary>
        /// Listed directly before DOC_UPLOAD_LEVEL_2_ID_FIELD, which keeps the level-2 pair next to
        /// each other in the field order.
        /// </summary>
        public const string DOC_UPLOAD_LEVEL_2_FIELD = "doc_upload_level_2";
        /// <summary>
        /// Placed between level 2 and level 3 in the field list, so it is handed over in that
        /// position.
        /// </summary>
        public const string DOC_UPLOAD_LEVEL_2_ID_FIELD = "doc_upload_level_2_id";
        /// <summary>
        /// Optional INT field following the level-2 id in the list order.
        /// </summary>
        public const string DOC_UPLOAD_LEVEL_3_FIELD = "doc_upload_level_3";
        /// <summary>
        /// Last of the upload level fields. It is followed only by DOC_NAME_FIELD and the ledger
        /// parts field.
        /// </summary>
        public const string DOC_UPLOAD_LEVEL_4_FIELD = "doc_upload_level_4";
        /// <summary>
        /// Its entry uses DataType INT like the upload level fields before it, and it is the last
        /// top-level field before the ledger parts list.
        /// </summary>
        public const string DOC_NAME_FIELD = "doc_name";
		/// <summary>
		/// Used as InternalName in Create, so stored configurations that refer to the type by this
		/// name depend on its exact text.
		/// </summary>
		public const string EXPORT_TYPE_NAME = "datev_pro";
        /// <summary>
        /// Fixed identifier of this export type. Changing it would make existing configurations
        /// point to a type that no longer exists.
        /// </summary>
        public const string EXPORT_TYPE_ID = "f36bb4cb-97dd-43d8-a69f-53eece61446d";

        /// <summary>
        /// Field list for the export. The order of the array is the order in which the fields are
        /// handed to the type definition.
        /// </summary>
        private static readonly ExportField[] cpa =
        {
            new ExportField{
                    // Many entries use their own name as the DMS source field, so by default the
                    // DMS field is expected to carry the same German name.
                    Name=CONSULTANT_ID_FIELD,
                    DMSField=CONSULTANT_ID_FIELD,
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
            },
            new ExportField{
                    Name= EXPORTED_AT_FIELD,
                    DMSField="WF_ARCHIVE_DATE",
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
            },
            new ExportField{
                    Name=INVOICE_DATE_FIELD,
                    DMSField=null,
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.DATE,
            },
            new ExportField{
                    Name=CURRENCY_FIELD,
                    DMSField="RBINV_CURRENCY",
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.TEXT,
            },
            new ExportField{
                    Name=INVOICE_ID_FIELD,
                    DMSField=INVOICE_ID_FIELD,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.TEXT,
            },
            new ExportField{
                    Name=INVOICE_FIELD_2,
                    DMSField=INVOICE_FIELD_2,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.TEXT,
            },
            new ExportField{
                    Name=TYPE_FIELD,
                    DMSField=TYPE_FIELD,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
            },
            new ExportField(){
                    Name=BP_ACCOUNT_NO_FIELD,
                    DMSField=BP_ACCOUNT_NO_FIELD,
                    Optional = true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
            },
            new ExportField{
                    Name=IS_INCOMING_INVOICE,
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.BOOLEAN,
            },
            new ExportField{
                    Name=AMOUNT_FIELD,
                    DMSField="RBINV_BRUTTO_VALUE",
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.DOUBLE,
             },
            new ExportField{
                    Name=CLIENT_ID_FIELD,
                    DMSField = CLIENT_ID_FIELD,
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
            },
            new ExportField{
                    Name=BATCH_BEGIN_FIELD,
                    DMSField = BATCH_BEGIN_FIELD,
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
                    DisplayName="Beginn Rechnungsstapel",
            },
            new ExportField{
                    Name=BATCH_END_FIELD,
                    DMSField = BATCH_END_FIELD,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
                    DisplayName="Ende Rechnungsstapel",
            },
            new ExportField{
                    Name=LEDGER_ACCOUNT_LENGTH,
                    DMSField = LEDGER_ACCOUNT_LENGTH,
                    Optional=false,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.TEXT,
            },
            new ExportField{
                    Name=INITIALS_FIELD,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.TEXT,
            },
            new ExportField
            {
                Name = DOC_LINK_FIELD,
                DMSField = DOC_LINK_FIELD,
                Optional = false,
                CanBeExpression=false,
                CanBeRef=true,
                CanBeSystemField=false,
                DataType=ERPDataType.URL,
            },
            new ExportField{
                    Name=RECEIVE_DATE,
                    DMSField=RECEIVE_DATE,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.DATE,
            },
            new ExportField{
                    Name=BATCH_NAME_FIELD,
                    DMSField = BATCH_NAME_FIELD,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.STRING,
            },
            new ExportField{
                    Name=FY_BEGIN_FIELD,
                    DMSField = FY_BEGIN_FIELD,
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.DATE,
            },
            new ExportField{
                    Name=ASSESMENT_YEAR_FIELD,
                    DisplayName= "JK",
                    Optional=true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.LONG,
            },
            new ExportField
            {
                    Name=DOC_UPLOAD_LEVEL_1_FIELD,
                    DisplayName = DOC_UPLOAD_LEVEL_1_FIELD,
                    Optional = true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.INT
            },
            new ExportField
            {
                    Name=DOC_UPLOAD_LEVEL_2_FIELD,
                    DisplayName = DOC_UPLOAD_LEVEL_2_FIELD,
                    Optional = true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.INT
            },
            new ExportField
            {
                    Name=DOC_UPLOAD_LEVEL_2_ID_FIELD,
                    DisplayName = DOC_UPLOAD_LEVEL_2_ID_FIELD,
                    Optional = true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.INT
            },
            new ExportField
            {
                    Name=DOC_UPLOAD_LEVEL_3_FIELD,
                    DisplayName=DOC_UPLOAD_LEVEL_3_FIELD,
                    Optional = true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.INT
            },
            new ExportField
            {
                    Name=DOC_UPLOAD_LEVEL_4_FIELD,
                    DisplayName = DOC_UPLOAD_LEVEL_4_FIELD,
                    Optional = true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.INT
            },
            new ExportField
            {
                    Name=DOC_NAME_FIELD,
                    DisplayName = DOC_NAME_FIELD,
                    Optional = true,
                    CanBeExpression=true,
                    CanBeRef=true,
                    CanBeSystemField=true,
                    DataType=ERPDataType.INT
            },
            new ExportField
            {
                    Name=LEDGER_PARTS_FIELD,
                    DMSField = LEDGER_PARTS_FIELD,
                    Optional=false,
                    CanBeExpression=false,
                    CanBeRef=false,
                    CanBeSystemField=false,
                    DataType=ERPDataType.GROUPED_LIST,
                    ShowInDialog=true,
                    Fields = new ExportField[]
                    {
                            new ExportField{
                                // Sub-fields of the ledger parts field. They take their values
                                // through DMSSubField rather than DMSField.
                                Name=LEDGER_PARTS_AMOUNT_FIELD,
                                Optional=false,
                                DMSSubField= LEDGER_PARTS_AMOUNT_FIELD,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.DOUBLE,
                            },
                            new ExportField
                            {
                                Name=LEDGER_PARTS_BOOKINGTEXT_FIELD,
                                Optional = true,
                                DMSSubField= LEDGER_PARTS_BOOKINGTEXT_FIELD,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.STRING
                            },
                            new ExportField
                            {
                                Name=LEDGER_PARTS_ACCOUNT_NO_FIELD,
                                Optional = true,
                                DMSSubField= LEDGER_PARTS_ACCOUNT_NO_FIELD_OLD,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.STRING
                            },
                            new ExportField
                            {
                                Name=LEDGER_PARTS_PERFORMANCE_DATE_FIELD,
                                Optional = true,
                                DMSSubField= LEDGER_PARTS_PERFORMANCE_DATE_FIELD,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.DATE
                            },
                            new ExportField
                            {
                                Name=EU_STATE_VAT_ID_FIELD,
                                DisplayName=EU_STATE_VAT_ID_FIELD,
                                DMSSubField= EU_STATE_VAT_ID_FIELD,
                                Optional = true,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.TEXT
                            },
                            new ExportField
                            {
                                Name=LEDGER_PARTS_DISCOUNT_AMOUNT_FIELD,
                                Optional = true,
                                DMSSubField= LEDGER_PARTS_DISCOUNT_AMOUNT_FIELD,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.DOUBLE
                            },
                            new ExportField
                            {
                                Name=KOST_1_FIELD,
                                DMSSubField= KOST_1_FIELD,
                                Optional = true,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.INT
                            },
                            new ExportField
                            {
                                Name=KOST_2_FIELD,
                                DMSSubField= KOST_2_FIELD,
                                Optional = true,
                                CanBeExpression=true,
                                CanBeRef=true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.INT
                            },
                            new ExportField
                            {
                                Name=KOST_AMOUNT,
                                DMSSubField= KOST_AMOUNT,
                                Optional = true,
                                CanBeExpression = true,
                                CanBeRef = true,
                                CanBeSystemField=true,
                                DataType=ERPDataType.DOUBLE
                            },
                            new ExportField
                            {
                                Name=LEDGER_PARTS_BU_FIELD,
                                DMSSubField= LEDGER_PARTS_BU_FIELD,
                                Optional = true,
                                CanBeExpression = true,
                                CanBeRef = true,
                                CanBeSystemField=true,
                                DataType = ERPDataType.TEXT
                            }
                    }
            }
        };

        /// <summary>
        /// Builds the definition registered for this export. Version, ExportTypeId and InternalName
        /// identify the type, and the exporter, config model and config control are all wired in
        /// here.
        /// </summary>
        public static ExportTypeDefinition Create()
        {
            // Each call builds a new definition object, but every call hands over the same static
            // cpa array as Fields. MultiExport is set to true, and the exporter, model and control
            // types are given as Type objects, so they are not instantiated here.
            return new ExportTypeDefinition
            {
                DisplayName = "Datev",
                InternalName = EXPORT_TYPE_NAME,
                Version = 7,
                ExportTypeId = EXPORT_TYPE_ID,
                MultiExport = true,
                Fields = cpa,
                ExporterType = typeof(DatevFormatExporter),
                FieldLabel = "Buchungssätze",
                ActionName = "Datev-Export",
                IconName = "//icons;component/datev_icon2.bmp",
                AdditionalConfigModelType = typeof(DatevAdditionalConfigModel),
                AdditionalConfigControlType = typeof(DatevAdditionalConfigControl),
            };
        }
    }
}
