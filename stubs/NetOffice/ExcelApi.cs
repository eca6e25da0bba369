// Stand-in for NetOffice's ExcelApi: an in-memory Excel with its open workbooks, their before-close
// and window-activation events, and saving a copy of a workbook.
using NetOffice.OfficeApi;

namespace NetOffice.ExcelApi
{
    public delegate void Application_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void Application_WindowActivateEventHandler(Workbook Wb, Window Wn);

    public class Application : COMObject
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            ActiveWindow = new Window(this);
        }

        /// <summary>Excel's version, e.g. "16.0"; the stand-in's can be set by the host.</summary>
        public string Version { get; set; } = "16.0";

        public Workbooks Workbooks { get; private set; }

        /// <summary>
        /// With no workbook open this stub throws. Excel's ActiveWorkbook gives null instead.
        /// </summary>
        public Workbook ActiveWorkbook { get { return Workbooks.Active ?? throw HostFile.NoneOpen("workbook"); } }

        public Window ActiveWindow { get; private set; }

        public event Application_WorkbookBeforeCloseEventHandler WorkbookBeforeCloseEvent;

        public event Application_WindowActivateEventHandler WindowActivateEvent;

        internal bool BeforeClose(Workbook wb)
        {
            bool cancel = false;
            WorkbookBeforeCloseEvent?.Invoke(wb, ref cancel);
            return !cancel;
        }

        internal void Activated(Workbook wb) { WindowActivateEvent?.Invoke(wb, ActiveWindow); }
    }

    public class Window : COMObject
    {
        readonly Application m_app;

        internal Window(Application app) { m_app = app; }

        public string Caption { get { return m_app.ActiveWorkbook.Name; } }
    }

    public class Workbooks : HostCollection<Workbook>
    {
        readonly Application m_app;

        internal Workbooks(Application app) { m_app = app; }

        public Workbook Open(string Filename)
        {
            var wb = Activate(w => w.FullName == Filename, () => new Workbook(m_app, Filename));
            m_app.Activated(wb);
            return wb;
        }
    }

    public class Workbook : COMObject
    {
        readonly Application m_app;
        readonly HostFile m_file;

        internal Workbook(Application app, string path)
        {
            m_app = app;
            m_file = new HostFile(path);
            BuiltinDocumentProperties = new DocumentProperties();
        }

        public string FullName { get { return m_file.FullName; } }

        public string Name { get { return m_file.Name; } }

        public object BuiltinDocumentProperties { get; private set; }

        public void SaveCopyAs(string Filename)
        {
            m_file.CopyTo(Filename);
        }

        /// <summary>Closes the workbook unless a before-close handler cancels.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (m_app.BeforeClose(this))
                m_app.Workbooks.Remove(this);
        }
    }
}
