/*
 * Title control that exposes an icon name, a display name, an edit-name flag and an icon-selection
 * command as dependency properties so they can be bound. None of these properties has a change
 * callback, so setting them runs no code in this class; they only store values for bindings.
 */
using DevExpress.Mvvm;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for MgmtTitle.xaml
    /// </summary>
    public partial class MgmtTitle : UserControl
    {
        public MgmtTitle()
        {
            InitializeComponent();
        }

        // Icon Name
        public static readonly DependencyProperty IconNameProperty =
            DependencyProperty.Register("IconName", typeof(string), typeof(MgmtTitle));
        public string IconName
        {
            get
            {
                return (string)GetValue(IconNameProperty);
            }
            set
            {
                SetValue(IconNameProperty, value);
            }
        }


        // Can Edit Name
        public static readonly DependencyProperty CanEditNameProperty =
            DependencyProperty.Register("CanEditName", typeof(bool), typeof(MgmtTitle), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to false, so the name is treated as not editable unless this is set.
        /// </summary>
        public bool CanEditName
        {
            get
            {
                return (bool)GetValue(CanEditNameProperty);
            }
            set
            {
                SetValue(CanEditNameProperty, value);
            }
        }


        // Display Name
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string), typeof(MgmtTitle));
        public string DisplayName
        {
            get
            {
                return (string)GetValue(DisplayNameProperty);
            }
            set
            {
                SetValue(DisplayNameProperty, value);
            }
        }


        // Select Icon Command
        public static readonly DependencyProperty SelectIconCommandProperty =
            DependencyProperty.Register("SelectIconCommand", typeof(DelegateCommand<MouseButtonEventArgs>), typeof(MgmtTitle));
        /// <summary>
        /// Typed to take the MouseButtonEventArgs of the click, so a bound command receives the raw
        /// mouse event rather than a view-model parameter.
        /// </summary>
        public DelegateCommand<MouseButtonEventArgs> SelectIconCommand
        {
            get
            {
                return (DelegateCommand<MouseButtonEventArgs>)GetValue(SelectIconCommandProperty);
            }
            set
            {
                SetValue(SelectIconCommandProperty, value);
            }
        }
    }
}
