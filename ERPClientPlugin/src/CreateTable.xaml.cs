/*
 * Modal dialog for creating a table or a dashboard: it creates an MgmtTable flagged New, and the
 * IsDashboard dependency property switches the window title between the two German captions.
 * TitleText is a plain computed property, so the IsDashboard change callback raises
 * PropertyChanged for it to make bindings re-read the title. New is enabled once Table.DisplayName
 * is non-empty and sets DialogResult to true.
 */
using System.Windows;
using System.Windows.Input;
using MelnoTec.DMS.ClientPlugin;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using System.ComponentModel;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Interaction logic for CreateTable.xaml
	/// </summary>
	internal partial class CreateTable : Window, INotifyPropertyChanged
	{
		public CreateTable()
		{
			DataContext = this;
			Table = new MgmtTable();
			Table.State = MgmtChangeState.New;

			InitializeComponent();
			Loaded += OnLoaded;
		}

		/// <summary>
		/// The change callback is what links this dependency property to the
		/// INotifyPropertyChanged-based TitleText; without it the title would not update when
		/// IsDashboard is set after loading.
		/// </summary>
		public static readonly DependencyProperty IsDashboardProperty = DependencyProperty.Register(nameof(IsDashboard), typeof(bool), typeof(CreateTable), new PropertyMetadata(IsDashboardChanged));
		public bool IsDashboard
		{
			get { return (bool)GetValue(IsDashboardProperty); }
			set { SetValue(IsDashboardProperty, value); }
		}
		public event PropertyChangedEventHandler? PropertyChanged;
		public static void IsDashboardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The callback is static, so the instance is recovered from the DependencyObject
			// before raising the event.
			if (d is CreateTable ct)
			{
				ct.OnPropertyChanged(nameof(TitleText));
			}
		}
		public void OnPropertyChanged(string propName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}

		public string TitleText => IsDashboard ? "Neues Dashboard" : "Neue Tabelle";

		void OnLoaded(object sender, RoutedEventArgs args)
		{
			Keyboard.Focus(nameInput);
		}

		public MgmtTable Table { get; private set; }


		private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !string.IsNullOrEmpty(Table.DisplayName);
		}
	}
}
