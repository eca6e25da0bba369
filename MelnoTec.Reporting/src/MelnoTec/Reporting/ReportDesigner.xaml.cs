/*
 * Ribbon window hosting the DevExpress report designer, backed by a report storage that supplies
 * new, opened and saved reports. The static constructor installs process-wide hooks once, among
 * them a Loaded handler for every Window that styles designer dialogs and the property filter from
 * ReportHelper. OpenReport can open an in-memory report under its source URL by briefly swapping
 * in SingleReportStorage, which returns that report for any load, then restoring the previous
 * storage. NewDocumentCommand creates reports through the current storage and is disabled when
 * there is none.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Data.Filtering.Exceptions;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.Security;
using DevExpress.XtraReports.UI;
using System;
using System.Linq;
using DevExpress.Xpf.Ribbon;

namespace MelnoTec.Reporting
{
    public partial class ReportDesigner : DXRibbonWindow
    {
        // Using a DependencyProperty as the backing store for ShowSaveAs.  
        // This enables animation, styling, binding, etc...  
        public static readonly DependencyProperty ShowSaveAsProperty =
            DependencyProperty.Register("ShowSaveAs", typeof(bool), typeof(ReportDesigner), new FrameworkPropertyMetadata(true));

        static ReportDesigner()
        {
            // Registered for the Window class, so it runs for every window in the process, not
            // only this one.
            EventManager.RegisterClassHandler(typeof(Window), Window.LoadedEvent, new RoutedEventHandler(OnWindowsLoaded));

            if (ScriptPermissionManager.GlobalInstance == null || ScriptPermissionManager.GlobalInstance.ScriptExecutionMode == ExecutionMode.Restricted)
            {
                ScriptPermissionManager.GlobalInstance = new ScriptPermissionManager(ExecutionMode.Unrestricted);
            }


            DevExpress.XtraReports.UI.XtraReport.FilterComponentProperties += ReportHelper.FilterProperties;

            ReportHelper.HideExpressionProperties();
        }

        public ReportDesigner()
        {
            InitializeComponent();
            reportDesigner.ReportStorage = new ReportFileStorage();
            NewDocumentCommand = new DelegateCommand(NewDocuemnt, CanNewDocument);
        }

        /// <summary>
        /// Only DevExpress dialogs owned by a ReportDesigner receive the merged theme dictionary;
        /// other windows are left unchanged.
        /// </summary>
        static void OnWindowsLoaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            if (window is DXDialogWindow && window.Owner is ReportDesigner)
            {
                var resource = new ResourceDictionary();
                resource.Source = new Uri("/MelnoTec.Reporting;component/Themes/DXStyle.xaml", UriKind.Relative);
                window.Resources.MergedDictionaries.Add(resource);
            }
        }

        public IReportStorage ReportStorage
        {
            get
            {
                return reportDesigner.ReportStorage;
            }
            set
            {
                reportDesigner.ReportStorage = value;
            }
        }

        /// <summary>
        /// A report with a SourceUrl is opened by that URL so the document keeps the name, while
        /// its content comes from the given object through SingleReportStorage. The finally block
        /// restores the storage even if OpenDocument throws, so later opens and saves use the
        /// normal storage.
        /// </summary>
        public void OpenReport(ReportObject report)
        {
            ReportDesignerDocument document = null;

            if (!string.IsNullOrEmpty(report.SourceUrl))
            {
                var oldStorage = ReportStorage;
                try
                {
                    reportDesigner.ReportStorage = new SingleReportStorage(report);
                    document = reportDesigner.OpenDocument(report.SourceUrl);
                }
                finally
                {
                    ReportStorage = oldStorage;
                }
            }
            else
            {
                document = reportDesigner.OpenDocument(report);
            }

            // Carries the report's unsaved state into the opened document so it counts as
            // modified.
            if (report.HasUnsavedChanges() && document != null)
            {
                document.Diagram?.SetHasChanges(true);
            }
        }


        public bool ShowSaveAs
        {
            get { return (bool)GetValue(ShowSaveAsProperty); }
            set { SetValue(ShowSaveAsProperty, value); }
        }
        public ICommand NewDocumentCommand { get; set; }
        void NewDocuemnt()
        {
            var report = reportDesigner.ReportStorage?.CreateNew();
            if (report != null)
            {
                reportDesigner.NewDocument(report);
            }
        }
        public DevExpress.Xpf.Reports.UserDesigner.ReportDesigner Designer
        {
            get { return reportDesigner; }
        }

        /// <summary>
        /// Disabled when no storage is set; otherwise the storage decides.
        /// </summary>
        bool CanNewDocument()
        {
            if (reportDesigner.ReportStorage == null)
                return false;
            return reportDesigner.ReportStorage.CanCreateNew();
        }
        /// <summary>
        /// Load-only storage: Load returns the wrapped report whatever name is asked for, and every
        /// create, open and save call is refused or returns null.
        /// </summary>
        private class SingleReportStorage : IReportStorage
        {
            private XtraReport _report;

            public SingleReportStorage(XtraReport report)
            {
                _report = report;
            }

            public bool CanCreateNew()
            {
                return false;
            }

            public bool CanOpen()
            {
                return false;
            }

            public XtraReport CreateNew()
            {
                return null;
            }

            public XtraReport CreateNewSubreport()
            {
                return null;
            }

            public string GetErrorMessage(Exception ex)
            {
                return ex.Message;
            }

            public XtraReport Load(string reportName, IReportSerializer serializer)
            {
                return _report;
            }

            public string Open(IReportDesignerUI callback)
            {
                return null;
            }

            public string Save(string saveName, IReportProvider reportProvider, bool allowUI, string path, IReportDesignerUI callback)
            {
                return null;
            }
        }

        /// <summary>
        /// Searches the designer's visual children for its DockLayoutManager and hides the
        /// horizontal ruler panel by its layout item name.
        /// </summary>
        private void reportDesigner_Loaded(object sender, RoutedEventArgs e)
        {
            var layoutManager = LayoutTreeHelper.GetVisualChildren(reportDesigner).OfType<DockLayoutManager>().First();

            var item = layoutManager.GetItem("HorizontalRulerPanel");
            layoutManager.DockController.Hide(item);
        }
    }
}
