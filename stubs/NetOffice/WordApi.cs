// Stand-in for NetOffice's WordApi: an in-memory Word with its open documents, their closing and
// activation events, and saving a copy of a document through its IPersistFile.
using NetOffice.OfficeApi;

namespace NetOffice.WordApi
{
    public delegate void Application_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void Application_WindowActivateEventHandler(Document Doc, Window Wn);

    public class Application : COMObject
    {
        public Application()
        {
            Documents = new Documents(this);
            ActiveWindow = new Window(this);
        }

        /// <summary>Word's version, e.g. "16.0"; the stand-in's can be set by the host.</summary>
        public string Version { get; set; } = "16.0";

        public Documents Documents { get; private set; }

        public Document ActiveDocument { get { return Documents.Active ?? throw HostFile.NoneOpen("document"); } }

        public Window ActiveWindow { get; private set; }

        /// <summary>Saves running in the background; the stand-in saves at once.</summary>
        public int BackgroundSavingStatus { get { return 0; } }

        public event Application_DocumentBeforeCloseEventHandler DocumentBeforeCloseEvent;

        public event Application_WindowActivateEventHandler WindowActivateEvent;

        internal bool BeforeClose(Document doc)
        {
            bool cancel = false;
            DocumentBeforeCloseEvent?.Invoke(doc, ref cancel);
            return !cancel;
        }

        internal void Activated(Document doc)
        {
            WindowActivateEvent?.Invoke(doc, ActiveWindow);
        }
    }

    public class Window : COMObject
    {
        readonly Application m_app;

        internal Window(Application app) { m_app = app; }

        public string Caption { get { return m_app.ActiveDocument.Name; } }
    }

    public class Documents : HostCollection<Document>
    {
        readonly Application m_app;
        int m_new;

        internal Documents(Application app) { m_app = app; }

        /// <summary>Opens the file (or activates it when it is open already).</summary>
        public Document Open(string FileName)
        {
            var doc = Activate(d => d.FullName == FileName, () => new Document(m_app, FileName));
            m_app.Activated(doc);
            return doc;
        }

        /// <summary>A new, unsaved document ("Document1", ...).</summary>
        public Document Add()
        {
            var name = "Document" + (++m_new);
            var doc = Activate(d => false, () => new Document(m_app, name));
            m_app.Activated(doc);
            return doc;
        }
    }

    public class Document : COMObject
    {
        readonly Application m_app;
        readonly HostFile m_file;

        internal Document(Application app, string path)
        {
            m_app = app;
            m_file = new HostFile(path);
            BuiltInDocumentProperties = new DocumentProperties();
        }

        public string FullName { get { return m_file.FullName; } }

        public string Name { get { return m_file.Name; } }

        /// <summary>The format the document is saved in (a WdSaveFormat value).</summary>
        public int SaveFormat { get { return (int)Enums.WdSaveFormat.wdFormatDocumentDefault; } }

        public object BuiltInDocumentProperties { get; private set; }

        /// <summary>The document behind the wrapper, which can save itself (IPersistFile).</summary>
        public override object UnderlyingObject { get { return m_file; } }

        public void Activate()
        {
            m_app.Documents.Active = this;
            m_app.Activated(this);
        }

        /// <summary>Closes the document unless a before-close handler cancels.</summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            if (m_app.BeforeClose(this))
                m_app.Documents.Remove(this);
        }
    }
}

namespace NetOffice.WordApi.Enums
{
    public enum WdSaveOptions
    {
        wdPromptToSaveChanges = -2,
        wdSaveChanges = -1,
        wdDoNotSaveChanges = 0,
    }

    public enum WdSaveFormat
    {
        wdFormatDocument = 0,
        wdFormatTemplate = 1,
        wdFormatText = 2,
        wdFormatTextLineBreaks = 3,
        wdFormatDOSText = 4,
        wdFormatDOSTextLineBreaks = 5,
        wdFormatRTF = 6,
        wdFormatUnicodeText = 7,
        wdFormatHTML = 8,
        wdFormatWebArchive = 9,
        wdFormatFilteredHTML = 10,
        wdFormatXML = 11,
        wdFormatXMLDocument = 12,
        wdFormatXMLDocumentMacroEnabled = 13,
        wdFormatXMLTemplate = 14,
        wdFormatXMLTemplateMacroEnabled = 15,
        wdFormatDocumentDefault = 16,
        wdFormatPDF = 17,
        wdFormatXPS = 18,
        wdFormatOpenDocumentText = 23,
    }
}
