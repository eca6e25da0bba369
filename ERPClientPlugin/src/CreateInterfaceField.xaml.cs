/*
 * Modal dialog for adding a field to an interface: it creates a new MgmtInterfaceField, offers a
 * fixed list of data types to bind against, and enables the New command once the field has a
 * display name. The window is its own DataContext, so XAML bindings read Column, ElementCache and
 * DataTypes from it. Executing New only sets DialogResult to true; the caller reads Column
 * afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MelnoTec.Common.WPF;
using Newtonsoft.Json.Linq;
using DevExpress.Xpf.Editors;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal partial class CreateInterfaceField : Window, INotifyPropertyChanged
    {
        MgmtInterface m_interface;
        /// <summary>
        /// Null until DataTypes is first read, then reused for the window's lifetime.
        /// </summary>
        ObservableCollection<DataTypeWrapper>? m_dataTypes;


        public CreateInterfaceField(int appId, MgmtCache elementCache, MgmtInterface iface)
        {
            // DataContext and Column are both set before InitializeComponent so bindings created
            // while the XAML loads resolve against this window and find a Column object.
            DataContext = this;
            m_interface = iface;
            ApplicationId = appId;
            ElementCache = elementCache;

            // New fields start as EnumText, which is also the first entry in DataTypes, and are
            // flagged New so the change state marks them as additions.
            Column = new MgmtInterfaceField
            {
                Type = ERPDataType.EnumText,
                State = MgmtChangeState.New
            };

            InitializeComponent();

            Loaded += CreateApplication_Loaded;
        }

        #region public

        public event PropertyChangedEventHandler? PropertyChanged;


        public int ApplicationId { get; private set; }
        public MgmtTable? RefTable { get; set; }


        /// <summary>
        /// Focus is set after Loaded because the name input cannot take keyboard focus before the
        /// visual tree is ready.
        /// </summary>
        void CreateApplication_Loaded(object? sender, EventArgs args)
        {
            Keyboard.Focus(nameInput);
        }

        public MgmtInterfaceField Column { get; private set; }
        public MgmtCache ElementCache { get; private set; }

        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only the display name is checked; the chosen type never blocks creation.
            e.CanExecute = !string.IsNullOrEmpty(Column.DisplayName);
        }


        /// <summary>
        /// Built on first read and cached, so every later read returns the same collection of 14
        /// types. Compared with table columns it has no EnumVariant, EnumKeyVal, EnumKey,
        /// EnumKeyRef or EnumReference entries.
        /// </summary>
        public ObservableCollection<DataTypeWrapper> DataTypes
        {
            get
            {
                if (m_dataTypes == null)
                {
                    m_dataTypes = InitDataTypes();
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumText));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Text));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EmailAddress));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Number));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Date));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.DateTime));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Logic));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.EnumValue));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Computed));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.FieldTransformation));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.Enum));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.BinData));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.ImageData));
                    m_dataTypes.Add(new DataTypeWrapper(ERPDataType.ColorData));
                }
                return m_dataTypes;
            }
        }

        /// <summary>
        /// Returns a new empty collection on each call; DataTypes fills it.
        /// </summary>
        private static ObservableCollection<DataTypeWrapper> InitDataTypes()
        {
            return new ObservableCollection<DataTypeWrapper>();
        }

        #endregion
    }



}
