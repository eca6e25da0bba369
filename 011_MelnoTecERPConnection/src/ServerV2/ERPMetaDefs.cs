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
        IntNumber = 2,
        Date = 3,
        Reference = 4,
        Document = 5,
        Expression = 6,
        Enum = 7,
        TextLine = 8,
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
        DocList = Directory,
        DocumentDirectory = Directory,
        SubDialog = ExtReference,
        ExtendedReference = ExtReference,
        Decimal = DecimalNumber,
        Integer = IntNumber,
        String = TextLine,
        Enumeration = Enum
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
        ExtractionConfig = 16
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

        String = 1,
        Integer = 2,
        DateTime = 3,
        Decimal = 4,
        Boolean = 5,
        Entity = 6,
        Blob = 7,
        // Name the importers use for the member above
        None = Undefined,
    }
}
