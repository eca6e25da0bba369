/*
 * Hosts an expression editor in a dialog whose auto-complete, dynamic columns and validation all
 * come from the ERPDataInfo passed in. The constructor fills the editor context before
 * InitializeComponent and attaches it afterwards, once the eedit control exists. OKCommand saves
 * the editor's text and closes the dialog with a true result. It is enabled only while the editor
 * reports no errors and, when type selection is shown, a DataType is chosen. The dialog is its own
 * DataContext, and DataType raises PropertyChanged for its bindings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using DevExpress.Data.Controls.ExpressionEditor;
using DevExpress.Mvvm;
using DevExpress.Xpf.ExpressionEditor;


namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for AutoCompleteExpressionEditorDlg.xaml
    /// </summary>
    public partial class AutoCompleteExpressionEditorDlg : Window, System.ComponentModel.INotifyPropertyChanged
    {
        private ERPExpressionDataType m_dataType;
        private readonly ExpressionEditorContext m_eeCtx;

        internal AutoCompleteExpressionEditorDlg(ERPDataInfo info, bool showDataTypeSelection, bool useFieldNames)
        {
            // These properties are set first because the OK predicate and the providers below read
            // them.
            UseFieldNames = useFieldNames;
            DataInfo = info;
            ShowDataTypeSelection = showDataTypeSelection;

            OKCommand = new DelegateCommand(() =>
            {
                this.eedit.SaveCommand.Execute(null);
                this.DialogResult = true;
            }, () =>
            {
                return (this.eedit.Errors == null || !this.eedit.Errors.Any()) && (!ShowDataTypeSelection || DataType != null);
            });

            this.DataContext = this;

            //setup the expression editor
            m_eeCtx = ExpressionEditorContextHelper.GetContext();
            // One AutoCompleteDataProvider instance serves as both the item provider and, through
            // the cast on the next line, the dynamic column provider.
            m_eeCtx.AutoCompleteItemsProvider = new AutoCompleteDataProvider(m_eeCtx, info, UseFieldNames);
            m_eeCtx.ColumnDynamicProvider = (AutoCompleteDataProvider) m_eeCtx.AutoCompleteItemsProvider;
            m_eeCtx.CriteriaOperatorValidatorProvider = new CriteriaValidatorProvider(info, UseFieldNames);

            if (info != null)
            {
                foreach (var childInfo in info.Children)
                {
                    // Adds one ColumnInfo per child of the data info, built from the child's
                    // Category with an empty Name and Description.
                    m_eeCtx.Columns.Add(new ColumnInfo(childInfo.Category)
                    {
                        Name = string.Empty,
                        Description = string.Empty,
                    });
                }
            }

            InitializeComponent();

            //intialize it with the context
            eedit.Context = m_eeCtx;
        }

        public string Expression
        {
            get => eedit.EditValue;
            set => eedit.EditValue = value;
        }

        public bool UseFieldNames { get; set; }

        public DelegateCommand OKCommand { get; set; }

        public ERPExpressionDataType? DataType
        {
            // Unknown is exposed as null, so a binding sees no selection until a real type is set;
            // assigning null stores Unknown.
            get => m_dataType == ERPExpressionDataType.Unknown ? null : (ERPExpressionDataType?) m_dataType;
            set
            {
                if (value != m_dataType)
                {
                    m_dataType = value ?? ERPExpressionDataType.Unknown;
                    OnPropertyChanged(nameof(this.DataType));
                }
            }
        }

        public ERPDataInfo DataInfo { get; private set; }

        public bool ShowDataTypeSelection { get; private set; }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
