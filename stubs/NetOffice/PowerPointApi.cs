// Stand-in for NetOffice's PowerPointApi: an in-memory PowerPoint with its open presentations, their
// close and window-activation events, and saving a copy of a presentation.
using NetOffice.OfficeApi;
using NetOffice.PowerPointApi.Events;

namespace NetOffice.PowerPointApi.Events
{
    public delegate void Application_PresentationCloseEventHandler(Presentation Pres);
    public delegate void Application_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
}

namespace NetOffice.PowerPointApi
{
    public class Application : COMObject
    {
        public Application()
        {
            Presentations = new Presentations(this);
            ActiveWindow = new DocumentWindow(this);
        }

        /// <summary>PowerPoint's version, e.g. "16.0"; the stand-in's can be set by the host.</summary>
        public string Version { get; set; } = "16.0";

        public Presentations Presentations { get; private set; }

        public Presentation ActivePresentation { get { return Presentations.Active ?? throw HostFile.NoneOpen("presentation"); } }

        public DocumentWindow ActiveWindow { get; private set; }

        public event Application_PresentationCloseEventHandler PresentationCloseEvent;

        public event Application_WindowActivateEventHandler WindowActivateEvent;

        internal void Closing(Presentation pres) { PresentationCloseEvent?.Invoke(pres); }

        internal void Activated(Presentation pres) { WindowActivateEvent?.Invoke(pres, ActiveWindow); }
    }

    public class DocumentWindow : COMObject
    {
        readonly Application m_app;

        internal DocumentWindow(Application app) { m_app = app; }

        public string Caption { get { return m_app.ActivePresentation.Name; } }
    }

    public class Presentations : HostCollection<Presentation>
    {
        readonly Application m_app;

        internal Presentations(Application app) { m_app = app; }

        public Presentation Open(string FileName)
        {
            var pres = Activate(p => p.FullName == FileName, () => new Presentation(m_app, FileName));
            m_app.Activated(pres);
            return pres;
        }
    }

    public class Presentation : COMObject
    {
        readonly Application m_app;
        readonly HostFile m_file;

        internal Presentation(Application app, string path)
        {
            m_app = app;
            m_file = new HostFile(path);
            BuiltInDocumentProperties = new DocumentProperties();
        }

        public string FullName { get { return m_file.FullName; } }

        public string Name { get { return m_file.Name; } }

        public object BuiltInDocumentProperties { get; private set; }

        public void SaveCopyAs(string FileName)
        {
            m_file.CopyTo(FileName);
        }

        /// <summary>The stand-in converts nothing: the copy is the presentation as it is.</summary>
        public void SaveCopyAs(string FileName, Enums.PpSaveAsFileType FileFormat)
        {
            m_file.CopyTo(FileName);
        }

        /// <summary>PowerPoint reports the close, then the presentation is gone.</summary>
        public void Close()
        {
            m_app.Closing(this);
            m_app.Presentations.Remove(this);
        }
    }
}

namespace NetOffice.PowerPointApi.Enums
{
    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation = 1,
        ppSaveAsDefault = 11,
        ppSaveAsOpenXMLPresentation = 24,
    }
}
