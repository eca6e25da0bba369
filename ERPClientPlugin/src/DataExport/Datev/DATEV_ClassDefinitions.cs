/*
 * Builds the parts of a ledger export. The field definition classes each turn one value into a CSV
 * cell, and the XML-serializable classes describe a document archive upload. A FieldDefinitionBase
 * subclass gets a getter delegate. GetCSVString runs that getter on a source object and hands the
 * result to the subclass. The subclass returns an empty or fixed cell for a missing optional
 * value, throws for a missing required value or one out of range, and formats the rest.
 * DocumentUploadDefinition is the archive root: it holds a header with a date and four filing
 * levels, and a content list of documents, each with a filing location, dates, notes and a file
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using MelnoTec.Common.Base.CSV;
using static MelnoTec.Common.i18n6f75;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    /// <summary>
    /// Accepts only values from zero up to but not including maxValue and writes them with two
    /// decimals in a fixed culture. With maxValue 100, a value of 99.999 passes and is printed as
    /// 100.00, while 100 itself throws.
    /// </summary>
    internal class DecimalFieldDefinition : FieldDefinitionBase
    {
        readonly decimal m_minValue;
        readonly decimal m_maxValue;

        public DecimalFieldDefinition(string header, Func<object, object> getValue,
            decimal maxValue, bool optional = true)
            : base(header, getValue, optional)
        {
            // The lower bound is always zero, so any negative value throws.
            m_minValue = 0;
            m_maxValue = maxValue;
        }
        private decimal MinValue() { return m_minValue; }
        private decimal MaxValue() { return m_maxValue; }

        protected override string GetCSVStringInternal(object value)
        {
            // The as cast gives a value only for a boxed decimal. A boxed int, double or string
            // yields null and is handled like a missing value.
            decimal? nvalue = value as decimal?;

            if (!nvalue.HasValue)
            {
                if (Optional)
                    return string.Empty;

                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665981) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633665980));
            }
            if (nvalue.Value < m_minValue)
                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665981) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633666029) + m_minValue.ToString() + x7bcd4bc31939abb6.yc24984f31663b004(1633666042));
            // The upper bound is exclusive here, while NumberFieldDefinition still accepts
            // maxValue itself.
            if (nvalue.Value >= m_maxValue)
                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665981) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633666045) + m_maxValue.ToString() + x7bcd4bc31939abb6.yc24984f31663b004(1633666042));

            // F2 always prints two decimals, so 12.5 becomes 12.50, using the separator of the
            // culture named here rather than the thread's current culture.
            return nvalue.Value.ToString("F2", CultureInfo.GetCultureInfo(x7bcd4bc31939abb6.yc24984f31663b004(1633666057)));
        }
    }

    /// <summary>
    /// File element of an uploaded document; only its name is written, as an attribute.
    /// </summary>
    public class DocumentFile
    {
        public DocumentFile()
        {
        }

        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One filing level in the archive header: the level goes into an attribute and the text
    /// becomes the element content.
    /// </summary>
    public class DocumentHeaderFilling
    {
        public DocumentHeaderFilling()
        {
        }

        [XmlAttribute("level")]
        public int Level
        {
            get;
            set;
        }

        [XmlText]
        public string Text
        {
            get;
            set;
        }
    }

    public class DocumentHeaderFillingCollection
    {
        public DocumentHeaderFillingCollection()
        {
            // The list is created up front so items can be added right after construction, as
            // DocumentUploadHeader does.
            Items = new List<DocumentHeaderFilling>();
        }


        /// <summary>
        /// Each entry is written as a repeated item element directly inside the collection element,
        /// without an extra wrapper.
        /// </summary>
        [XmlElement("item", typeof(DocumentHeaderFilling), Order = 0)]
        public List<DocumentHeaderFilling> Items
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Filing path of a document as an ordered list of levels, each written as a filing element in
    /// the order it was added.
    /// </summary>
    public class DocumentLocation
    {
        public DocumentLocation()
        {
            Parts = new List<DocumentLocationPart>();
        }

        [XmlElement("filing", typeof(DocumentLocationPart), Order = 0)]
        public List<DocumentLocationPart> Parts
        {
            get;
            set;
        }

        /// <summary>
        /// Appends without checking the level or duplicates, so the caller controls the order;
        /// GetExportDoc adds levels 1 to 4 in sequence.
        /// </summary>
        public void Add(DocumentLocationPart part)
        {
            Parts.Add(part);
        }
    }

    /// <summary>
    /// One filing level with level and number as attributes and the level text as element content;
    /// a null Number is left out of the XML by the serializer.
    /// </summary>
    public class DocumentLocationPart
    {
        public DocumentLocationPart()
        {
        }

        [XmlAttribute("level")]
        public int Level
        {
            get;
            set;
        }

        [XmlAttribute("number")]
        public string Number
        {
            get;
            set;
        }

        [XmlText]
        public string Text
        {
            get;
            set;
        }
    }

    public class DocumentUploadContent
    {
        public DocumentUploadContent()
        {
            List = new List<DocumentUploadDoc>();
        }

        [XmlAttribute("numberOfDocuments")]
        public int NumberOfDocuments
        {
            // The count is taken from the list, so it always matches the documents written. The
            // empty setter exists because XmlSerializer only writes read-write properties, and any
            // incoming value is dropped.
            get
            {
                return List.Count;
            }
            set
            {
            }
        }

        [XmlElement("document", typeof(DocumentUploadDoc), Order = 0)]
        public List<DocumentUploadDoc> List
        {
            get;
            set;
        }

        /// <summary>
        /// No duplicate check here; DocumentUploadDefinition.AddDocument does that before calling.
        /// </summary>
        internal void AddDocument(DocumentUploadDoc doc)
        {
            List.Add(doc);
        }
    }

    /// <summary>
    /// Root of the archive XML, written as header then content, with version and guid as
    /// attributes.
    /// </summary>
    [XmlRoot("archive")]
    public class DocumentUploadDefinition
    {
        public DocumentUploadDefinition()
        {
            // Each instance gets a fresh GUID and a header stamped with the local time at
            // construction.
            GUID = Guid.NewGuid().ToString();
            Version = x7bcd4bc31939abb6.yc24984f31663b004(1633665921);
            Header = new DocumentUploadHeader();
            Header.Date = DateTime.Now;
            Content = new DocumentUploadContent();
        }

        public void AddDocument(DocumentUploadDoc doc)
        {
            // Duplicates are found by an exact, case-sensitive Id match. GetExportDoc upper-cases
            // ids, so the same file added twice is kept once.
            if (!Content.List.Any(a => a.Id == doc.Id))
            {
                Content.AddDocument(doc);
            }
        }


        [XmlAttribute("version")]
        public string Version
        {
            get;
            set;
        }

        [XmlAttribute("guid")]
        public string GUID
        {
            get;
            set;
        }

        [XmlElement("header", Order = 0)]
        public DocumentUploadHeader Header
        {
            get;
            set;
        }


        [XmlElement("content", Order = 1)]
        public DocumentUploadContent Content
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One archived document, written in the order filing location, description, creation date,
    /// change date, notes, RTF notes and file.
    /// </summary>
    public class DocumentUploadDoc
    {
        public DocumentUploadDoc()
        {
            // Location and File are created here so that callers and the FileName setter can fill
            // them without null checks.
            Location = new DocumentLocation();
            File = new DocumentFile();
        }
        [XmlAttribute("guid")]
        public string Id
        {
            get;
            set;
        }

        [XmlElement("filingLocation", Order = 0)]
        public DocumentLocation Location
        {
            get;
            set;
        }

        [XmlElement("description", Order = 1)]
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// The nullable dates stay out of the XML; the string properties below write them in a
        /// fixed text format instead.
        /// </summary>
        [XmlIgnore]
        public DateTime? CreationDate { get; set; }

        [XmlIgnore]
        public DateTime? ChangeDate { get; set; }

        public bool CreationDateSpecfied
        {
            get { return CreationDate != null; }
        }

        public bool ChangeDateSpecfied
        {
            get { return ChangeDate != null; }
        }

        [XmlElement("creationDate", Order = 2)]
        public string CreationDateStr
        {
            get
            {
                // A null date gives a null string, and the serializer omits null elements, so the
                // element is left out when the date is unknown. The empty setter only satisfies
                // XmlSerializer.
                return CreationDate?.ToString(x7bcd4bc31939abb6.yc24984f31663b004(1633665709));
            }
            set
            {
            }
        }

        [XmlElement("changeDate", Order = 3)]
        public string ChangeDateStr
        {
            get { return ChangeDate?.ToString(x7bcd4bc31939abb6.yc24984f31663b004(1633665709)); }
            set { }
        }

        [XmlElement("notes", Order = 4)]
        public string Notes
        {
            get;
            set;
        }

        [XmlElement("notesRtf", Order = 5)]
        public string NotesRtf {
            get;
            set;
        }


        [XmlIgnore]
        public string FileName
        {
            // Write-only shortcut into File.Name that the serializer ignores; it needs File to be
            // non-null.
            set { File.Name = value; }
        }


        [XmlElement("file", Order = 6)]
        public DocumentFile File
        {
            get;
            set;
        }

    }

    public class DocumentUploadHeader
    {
        public DocumentUploadHeader()
        {
            // Every header starts with four filing items for levels 1 to 4 with fixed texts,
            // whatever locations the documents use.
            Filling = new DocumentHeaderFillingCollection();
            Filling.Items.Add(new DocumentHeaderFilling() { Level = 1, Text = x7bcd4bc31939abb6.yc24984f31663b004(1633665553) });
            Filling.Items.Add(new DocumentHeaderFilling() { Level = 2, Text = x7bcd4bc31939abb6.yc24984f31663b004(1633665618) });
            Filling.Items.Add(new DocumentHeaderFilling() { Level = 3, Text = x7bcd4bc31939abb6.yc24984f31663b004(1633665511) });
            Filling.Items.Add(new DocumentHeaderFilling() { Level = 4, Text = x7bcd4bc31939abb6.yc24984f31663b004(1633665768) });
        }

        [XmlIgnore]
        public DateTime Date
        {
            get;
            set;
        }
        [XmlElement("date", Order = 0)]
        public string DateString
        {
            get
            {
                // Date is written only through this string, with the same pattern as the document
                // dates; the setter discards input.
                return Date.ToString(x7bcd4bc31939abb6.yc24984f31663b004(1633665709));
            }
            set
            {
            }
        }

        [XmlElement("filingItems", Order = 1)]
        public DocumentHeaderFillingCollection Filling
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Placeholder column that never reads a value: a text column gets a fixed literal and any
    /// other column an empty cell.
    /// </summary>
    class DummyFieldDefinition : FieldDefinitionBase
    {
        readonly bool m_isText;
        /// <summary>
        /// No getter is passed and the field is optional, so GetCSVString always hands null to
        /// GetCSVStringInternal.
        /// </summary>
        public DummyFieldDefinition(string header, bool isText)
            : base(header, null, true)
        {
            m_isText = isText;
        }
        private bool IsText()
        {
            return m_isText;
        }

        protected override string GetCSVStringInternal(object value)
        {
            if (IsText())
                return x7bcd4bc31939abb6.yc24984f31663b004(1633665722);

            return string.Empty;
        }
    }

    /// <summary>
    /// Shared part of every column definition: the header name, the optional flag and the getter
    /// that pulls the cell value out of a source object.
    /// </summary>
    abstract class FieldDefinitionBase
    {
        private readonly Func<object, object> m_getValue;
        private readonly string m_header;
        private readonly bool m_optional;

        public FieldDefinitionBase(string header, Func<object, object> getValue,
            bool optional = true)
        {
            m_header = header;
            m_optional = optional;

            m_getValue = getValue;
        }

        protected Func<object, object> GetValue
        {
            get { return m_getValue; }
        }

        public string Header
        {
            get { return m_header; }
        }

        protected bool Optional
        {
            get { return m_optional; }
        }

        /// <summary>
        /// Runs the getter on obj, or leaves the value null when no getter was given, then leaves
        /// validation and formatting to the subclass. When obj is null, the getter itself must cope
        /// with that.
        /// </summary>
        public string GetCSVString(object obj = null)
        {
            object value = null;
            if (GetValue != null)
                value = GetValue(obj);

            return GetCSVStringInternal(value);
        }

        protected abstract string GetCSVStringInternal(object value);


    }

    /// <summary>
    /// Integer column that accepts 0 through maxValue inclusive. With maxValue 9999, the value 9999
    /// passes and 10000 throws; with the default, only negatives are rejected.
    /// </summary>
    class NumberFieldDefinition : FieldDefinitionBase
    {
        readonly int m_minValue = 0;
        readonly int m_maxValue;

        public NumberFieldDefinition(string header, Func<object, object> getValue,
            int maxValue = int.MaxValue, bool optional = true)
            : base(header, getValue, optional)
        {
            m_minValue = 0;
            m_maxValue = maxValue;
        }
        private int MinValue() { return m_minValue; }
        private int MaxValue() { return m_maxValue; }

        protected override string GetCSVStringInternal(object value)
        {
            // Only a boxed int gets through this cast; a long or decimal is treated as missing.
            int? nvalue = value as int?;

            if (!nvalue.HasValue)
            {
                if (Optional)
                    return string.Empty;

                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665981) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633665980));
            }
            if (nvalue.Value < m_minValue)
                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665981) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633666029) + m_minValue.ToString() + x7bcd4bc31939abb6.yc24984f31663b004(1633666042));
            if (nvalue.Value > m_maxValue)
                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665981) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633666045) + m_maxValue.ToString() + x7bcd4bc31939abb6.yc24984f31663b004(1633666042));

            return nvalue.ToString();
        }


    }

    /// <summary>
    /// A StringWriter reports UTF-16 by default. Reporting UTF-8 makes an XmlWriter that writes
    /// into it declare utf-8 in the XML declaration, while the content stays a .NET string.
    /// </summary>
    class StringWriterUtf8 : StringWriter
    {
        public StringWriterUtf8()
        {
        }
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }

    /// <summary>
    /// Text column: converts the value with ToString, checks the length, escapes it through
    /// CSVHelper and wraps it in the same delimiter on both sides.
    /// </summary>
    class TextFieldDefinition : FieldDefinitionBase
    {
        readonly int m_maxLength;

        public TextFieldDefinition(string header, Func<object, object> getValue,
            int maxLength = int.MaxValue, bool optional = true) :
            base(header, getValue, optional)
        {
            m_maxLength = maxLength;
        }
        private int MaxLength()
        {
            return m_maxLength;
        }





        protected override string GetCSVStringInternal(object value)
        {
            string svalue = null;
            if (value != null)
                svalue = value.ToString();

            // Null and empty text both count as missing. An optional text field then returns a
            // fixed literal instead of string.Empty, unlike the number columns.
            if (string.IsNullOrEmpty(svalue))
            {
                if (Optional)
                    return x7bcd4bc31939abb6.yc24984f31663b004(1633665722);

                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665981) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633665980));
            }
            // The length is checked on the raw text before escaping, so escape characters don't
            // count. With maxLength 9, the account 123456789 passes and 1234567890 throws.
            if (svalue.Length > MaxLength())
                throw new Exception(x7bcd4bc31939abb6.yc24984f31663b004(1633665727) + Header + x7bcd4bc31939abb6.yc24984f31663b004(1633665774) +
                                        MaxLength().ToString() + x7bcd4bc31939abb6.yc24984f31663b004(1633665781));

            return x7bcd4bc31939abb6.yc24984f31663b004(1633663969) + CSVHelper.GetCSVString(svalue, true) + x7bcd4bc31939abb6.yc24984f31663b004(1633663969);
        }
    }
}
