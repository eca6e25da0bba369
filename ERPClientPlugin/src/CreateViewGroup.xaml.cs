/*
 * A WPF dialog for creating a new view group, optionally together with a table or calendar view.
 * The constructor fills its state and makes the window its own DataContext before the XAML loads.
 * The New command is enabled only while the group has a display name and, when a view is wanted, a
 * table is chosen. Running the command sets DialogResult to true, after which the caller reads
 * Group and Table.
 */
using MelnoTec.ERP.Connection;
using System;
using System.Windows;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaction logic for CreateViewGroup.xaml
    /// </summary>
    internal partial class CreateViewGroup
    {
        public CreateViewGroup(int appId, MgmtCache elementCache, bool withView, bool calendarView, MgmtTableWrapperBase table)
        {
            ElementCache = elementCache;
            ApplicationId = appId;
            DataContext = this;

            Group = new MgmtViewGroup();
            Group.State = MgmtChangeState.New;
            WithView = withView;

            // True exactly when the caller passed a table in; a null table leaves the Table
            // property to be chosen in the dialog.
            IsTableReadOnly = table != null;
            Table = table;

            // The properties above are assigned before the XAML loads, so bindings to this
            // DataContext see their final values when they first read them.
            InitializeComponent();

            if (WithView)
            {
                if (calendarView)
                    Title = MelnoTec.Common.tr._("Neue Kalenderansicht anlegen");
                else
                    Title = MelnoTec.Common.tr._("Neue Tabellenansicht anlegen");
            }
            else
            {
                Title = MelnoTec.Common.tr._("Neue Gruppe anlegen");
            }
            
            this.Loaded += CreateApplication_Loaded;
        }

        public MgmtCache ElementCache { get; private set; }

        public bool IsTableReadOnly { get; private set; }

        public bool WithView { get; private set; }

        public MgmtTableWrapperBase Table { get; set; }

        public int ApplicationId { get; private set; }
        private void CreateApplication_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(nameInput);
        }

        public MgmtViewGroup Group { get; private set; }
        

        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult to true closes the modal dialog with a positive result.
            DialogResult = true;
        }

        private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Example: DisplayName "Kunden" with WithView false enables the command; with WithView
            // true it stays disabled until Table is set.
            e.CanExecute = !String.IsNullOrEmpty(Group.DisplayName);
            if (WithView)
            {
                e.CanExecute &= Table != null;
            }
        }
    }
}
