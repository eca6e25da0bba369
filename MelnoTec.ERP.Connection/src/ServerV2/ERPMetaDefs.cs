/*
 * Declares internal enums for column data types, column configuration types and entity storage
 * types. Each enum lists its core members first, then extra names for spellings used elsewhere. An
 * extra name either reuses a core value, so both names are the same enum value, or takes a new
 * explicit number. Because several names can share one number, Enum.ToString and any serializer
 * that writes names may give back any of them, so compare values rather than names.
 */
namespace MelnoTec.ERP.Connection.ServerV2
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum ERPDataType
    {
        /// <summary>
        /// Kept in step with the public ERPDataType; there is no member for 0.
        /// </summary>
        Text = 1,
        /// <summary>
        /// The core members 1 to 23 run one apart with no gaps. default(ERPDataType) is 0, which
        /// matches no name, so an unset field holds no member.
        /// </summary>
        IntNumber = 2,
        Date = 3,
        /// <summary>
        /// Reference (4) is also reached through ForeignKey, Object, Entity and ARR_LINK below, and
        /// all of them equal 4.
        /// </summary>
        Reference = 4,
        Document = 5,
        Expression = 6,
        Enum = 7,
        TextLine = 8,
        /// <summary>
        /// SubDialog and ExtendedReference below are both this value, 9.
        /// </summary>
        ExtReference = 9,
        DecimalNumber = 10,
        Boolean = 11,
        Counter = 12,
        Mail = 13,
        Url = 14,
        Directory = 15,
        MailDocument = 16,
        Time = 17,
        DateTime = 18,
        PhoneNo = 19,
        Money = 20,
        Percent = 21,
        Color = 22,
        Guid = 23,
        // Names the importers and the plug-in use for the members above
        Blob = Document,
        /// <summary>
        /// DocList and DocumentDirectory are the same value as Directory (15), so a switch over
        /// this enum can hold only one case label among the three.
        /// </summary>
        DocList = Directory,
        DocumentDirectory = Directory,
        SubDialog = ExtReference,
        ExtendedReference = ExtReference,
        Decimal = DecimalNumber,
        Integer = IntNumber,
        /// <summary>
        /// String maps to TextLine (8), not to Text (1), while multi-line names such as MemoText
        /// and MultilineText map to Text.
        /// </summary>
        String = TextLine,
        Enumeration = Enum,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        BIGSTRING_ERP = Text, ERPMemo = Text, FREE_TEXT = Text, LARGE_TEXT = Text, long_text = Text, MemoText = Text,
        /// <summary>
        /// Aliases compile to the core value they name: INT, Int32 and LONG are all 2, so
        /// (int)ERPDataType.LONG is 2 and ERPDataType.LONG == ERPDataType.IntNumber.
        /// </summary>
        MultilineText = Text, TEXT = Text, INT = IntNumber, Int = IntNumber, Int32 = IntNumber, INTEGER = IntNumber,
        IntegerValue = IntNumber, LONG = IntNumber, DATE = Date, DateOnly = Date, DateValue = Date,
        ERPDataTypeDate = Date, t_Datum = Date, ForeignKey = Reference, Ref = Reference, REFERENCE = Reference,
        DMSDocument = Document, DmsDocument = Document, DOCUMENT = Document, FILE = Document,
        ERPExpression = Expression, ExpressionColumn = Expression, EnumValue = Enum, ERPDataTypeString = TextLine,
        ERPString = TextLine, FixedString = TextLine, STRING = TextLine, STRING_ERP = TextLine,
        StringValue = TextLine, t_AlphaNum = TextLine, UNICODE_STRING = TextLine, ExternalReference = ExtReference,
        DECIMAL = DecimalNumber, DOUBLE = DecimalNumber, DoubleValue = DecimalNumber, Bool = Boolean,
        BOOLEAN = Boolean, BooleanValue = Boolean, ERPDataTypeLogical = Boolean, Logic = Boolean, LOGICAL = Boolean,
        Logical = Boolean, Email = Mail, EMAIL = Mail, EmailAddress = Mail, Hyperlink = Url, LinkUrl = Url, URL = Url,
        WebUrl = Url, DIRECTORY = Directory, ERP_DIRECTORY = Directory, EMailDocument = MailDocument, t_Zeit = Time,
        DateAndTime = DateTime, DATETIME = DateTime, ERPDataTypeDateTime = DateTime, ERPDateTime = DateTime,
        t_Zeitstempel = DateTime, Timestamp = DateTime, Phone = PhoneNo, TelephoneNumber = PhoneNo, Currency = Money,
        /// <summary>
        /// Object is an alias of Reference (4) rather than a new number, so 25 has no name and
        /// Enum.IsDefined returns false for it.
        /// </summary>
        ERPMoney = Money, ColorData = Color, UUID = Guid, Memo = 24, Object = Reference, ObjectReference = 26,
        DoubleLink = 27, EnumText = 28, Number = 29, Computed = 30, FieldTransformation = 31, BinData = 32,
        ImageData = 33, EnumKeyRef = 34, EnumReference = 35, EnumVariant = 36, EnumKeyVal = 37, EnumKey = 38,
        GROUPED_LIST = 39, File = 40, Collection = 41, Double = DecimalNumber, DMSLink = Document, URI = 44, EntityObject = 45,
        Default = 46, Entity = Reference, LookupValue = 48, DB_BINARY = 49, DB_TRANSACTION_BINARY = 50, table_link = 51,
        Picture = Document, XML_Export = Text, Long = Money, LongTime = Percent, UInt = Color, ULong = Counter, Char = PhoneNo, DMSFile = 59,
        DMSFolder = 60, MultiEnum = Enum, SQL = Expression, Select = 63, OCRData = 64, EntityList = 65, FolderPath = 66,
        ERPHTML = 67, ERPDMSLink = 68, ERPBlob = 69, ERPCombo = 70, ERPImportRadio = 71, ERPVarComboList = 72,
        /// <summary>
        /// Letter case matters in these names: Table is 80 but TABLE is 110, and Image (95) and
        /// IMAGE (188) or Number (29) and NUMBER (122) are also separate members, so text must be
        /// parsed case-sensitively to tell them apart.
        /// </summary>
        CdfCBase = 73, CdfKBase = 74, CdfDocument = 75, IP = 76, Zip = 77, NZip = 78, Dynamic = 79, Table = 80,
        ReferencedApplication = 81, StaticReferencedType = 82, ERP_INTERFACE = 83, LinkFile = 84, LinkFolder = 85,
        TABLESET = 86, IMP_AGGREGATE = 87, Binary = 88, Link = 89, Clob = 90, Unknown = 91, DMSDocumentReference = 92,
        Short = 93, Float = 94, Image = 95, CodeEditor = 96, FTSBox = 97, TreeBox = 98, ProgressBar = 99,
        CheckEdit = 100, Attachment = Document, Fax = 102, Page = 103, Xml = 104, JsonB = 105, String2 = 106, USDate = 107,
        /// <summary>
        /// The ARR_ names add no values of their own; each maps to a core member, for example
        /// ARR_INT is IntNumber (2), so an array column can't be told from a plain one by this
        /// value alone.
        /// </summary>
        ModuleDateTime = 108, Folder = 109, TABLE = 110, ARR_BLOB = Document, ARR_BOOL = Boolean, ARR_DATE = Date,
        ARR_DECIMAL = DecimalNumber, ARR_INT = IntNumber, ARR_LINK = Reference, ARR_LISTBOX = Enum, ARR_STRING = TextLine, ARR_TIME = DateTime,
        ARR_XML = Text, ARR_XMLDOC = Document, NUMBER = 122, DocumentReference = 123, Any = 124, CheckBox = 125,
        ComboBox = 126, LookupList = 127, Archive = 128, CloudStorageLink = Document, DocumentLink = 130, FileBinary = 131,
        /// <summary>
        /// None is 137 and Unknown is 91 here, not 0, so a check against ERPDataType.None does not
        /// catch an unset field holding 0.
        /// </summary>
        FileReference = 132, Writeback = 133, NonMainRef = 134, EntityGroup = 135, UNKNOWN = 136, None = 137,
        OriginalFilename = 138, OriginalPath = 139, OriginalFileSize = 140, Calculated = 141, AssociationTable = 142,
        SearchReference = 143, ERPDT_Ref = 144, ERPDT_Unknown = 145, SubTable = 146, Byte = 147, MemoLink = 148,
        ConfigurableValue = 149, Null = 150, Equity = 151, SystemEntry = 152, Task = 153, Formula = 154,
        Password = 155, ReferenceComparison = 156, SerialNumber = 157, Dereferenceable = 158, Dependent = 159,
        Option = 160, MultiFile = 161, MultiEntity = 162, ValueInterval = 163, DataBinary = 164,
        DOCUMENTCATEGORY = 165, REFERENCELIST = 166, Group = 167, Related = 168, Label = 169, HTML = 170,
        Derived = Expression, SableView = 172, MgmtTable = 173, Small = 174, Medium = 175, BigInt = 176, Widetext = 177,
        Multiline = 178, CaptureImage = 179, Quantity = 180, Entry = 181, DmsOverview = 182, List = 183,
        References = 184, Documents = 185, HandFax = 186, SCAN = 187, IMAGE = 188, VirtualDocumentProperty = 189,
        EntryOid = 190, DocumentOid = 191, CodeText = 192, TextFile = 193, BinaryFile = 194, PreviewImage = 195,
        ExtensionManaged = 196, RefCol = 197, DateInfomation = 198, Subview = 199, SubviewSet = 200,
        /// <summary>
        /// ForeignKeyLookUp (204) is the highest value in this enum, and a new name should take a
        /// number not yet used unless it is meant as an alias.
        /// </summary>
        Filearchive = 201, FilearchiveSet = 202, ForeignKeyComboBox = 203, ForeignKeyLookUp = 204,
    }

    /// <summary>
    /// Data type of a column configuration
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum ERPConfigType
    {
        /// <summary>
        /// Kept in step with the public ERPConfigType, values 0 to 16.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Unknown at 0 is also default(ERPConfigType), so an unset config type reads as Unknown.
        /// </summary>
        Text = 1,
        Expression = 2,
        Number = 3,
        DecimalNumber = 4,
        Date = 5,
        Bool = 6,
        View = 7,

        Directory = 8,
        File = 9,
        Metadata = 10,
        Counter = 11,
        StringList = 12,
        ExprDataType = 13,
        DateType = 14,
        DisplayType = 15,
        ExtractionConfig = 16,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        String = Text, STRING = Text, StringValue = Text, Int = Number, DECIMAL = DecimalNumber,
        DecimalValue = DecimalNumber, BOOL = Bool, Boolean = Bool, BOOLEAN = Bool, StringArray = StringList,
        /// <summary>
        /// ExpressionDataType, ExpressionDateType and ExpressionDisplayType equal 13, 14 and 15, so
        /// they add no new values.
        /// </summary>
        ExpressionDataType = ExprDataType, ExpressionDateType = DateType, ExpressionDisplayType = DisplayType,
        /// <summary>
        /// New numbers continue at 17, right after ExtractionConfig (16), and run without gaps up
        /// to Options (35).
        /// </summary>
        Option = 17, Category = 18, MASK = 19, JSON = 20, DMS_DIRECTORY = 21, LargeText = 22, DMSRootPath = 23,
        Script = 24, Enum = 25, Array = 26, Overview = 27, EntityFieldReadFormula = 28, ExpressionMask = 29,
        /// <summary>
        /// ENUM (31) and Enum (25) differ only by case yet are separate members. Struct is another
        /// name for Group (32), so a switch can have a case for Group or for Struct but not both.
        /// </summary>
        ExpressionValue = 30, ENUM = 31, Group = 32, Code = 33, Time = 34, Options = 35, Struct = Group,
    }

    /// <summary>
    /// Type of entity storage
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum ERPStorageType
    {
        /// <summary>
        /// Kept in step with the public ERPStorageType, values 0 to 6.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Undefined is 0, the default, and None and Unknown are further names for it, so all three
        /// test equal to an unset value.
        /// </summary>
        String = 1,
        Integer = 2,
        DateTime = 3,
        Decimal = 4,
        Boolean = 5,
        Entity = 6,
        /// <summary>
        /// Blob is 7, one past Entity, and the new numbers below start at 8 with XML.
        /// </summary>
        Blob = 7,
        // Name the importers use for the member above
        None = Undefined,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Unknown = Undefined, Text = String, Varchar = String, Int = Integer, Date = DateTime, Timestamp = DateTime,
        /// <summary>
        /// Reference is Entity (6), and the new numbers run from XML (8) through Original (14)
        /// without gaps.
        /// </summary>
        Double = Decimal, Bool = Boolean, Reference = Entity, XML = 8, Guid = 9, Pict = 10, NotStored = 11,
        External = 12, Float = 13, Original = 14, Processed = String, OCR = Integer, Thumb = DateTime, Scan = Decimal, Import = Boolean,
        /// <summary>
        /// Import_Unrecognized jumps to 20, so 15 to 19 have no name here and Enum.IsDefined is
        /// false for them. Number (22) is the highest value.
        /// </summary>
        Import_Unrecognized = 20, Char = 21, Number = 22,
    }
}
