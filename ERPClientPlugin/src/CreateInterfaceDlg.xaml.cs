/*
 * Modal dialog for creating an interface: it builds an MgmtInterface flagged New, serves it and
 * the element cache as binding sources with the window as DataContext, and lets a table choice
 * prefill the interface's display name. New is enabled once Interface.DisplayName is non-empty,
 * and executing it sets DialogResult to true.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.Common.WPF;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Interaction logic for CreateInterfaceDlg.xaml
	/// </summary>
	internal partial class CreateInterfaceDlg : Window
	{
		private MgmtTableWrapper? m_table;

		public CreateInterfaceDlg(MgmtCache elementCache)
		{
			ElementCache = elementCache;
			DataContext = this;

			Interface = new MgmtInterface();
			Interface.State = MgmtChangeState.New;

			InitializeComponent();
			Loaded += CreateInterface_Loaded;
		}

		public object? ElementCache { get; }
		public string TitleText => "Neue Schnittstelle";

		public MgmtTableWrapper? Table
		{
			get { return m_table; }
			set
			{
				if (m_table != value)
				{
					// Read before the swap so a display name taken from the old table can still be
					// recognised; null when no table was set before.
					var prevName = m_table?.DisplayName;
					m_table = value;
					if (m_table != null)
					{
						// The display name is replaced only when it is empty or when
						// Interface.Name equals the previous table's display name; otherwise the
						// current display name is kept.
						if (string.IsNullOrEmpty(Interface.DisplayName) || Interface.Name == prevName)
							Interface.DisplayName = m_table.DisplayName;
					}
				}
			}
		}

		void CreateInterface_Loaded(object sender, RoutedEventArgs e)
		{
			Keyboard.Focus(nameInput);
		}

		public MgmtInterface Interface { get; private set; }

		private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !string.IsNullOrEmpty(Interface.DisplayName);
		}

    }
}
