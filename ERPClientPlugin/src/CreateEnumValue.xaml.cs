/*
 * Small modal dialog that collects one text value: the window is its own binding source, Value
 * raises PropertyChanged so bindings see edits, and the New command stays disabled until Value is
 * non-empty. Executing the command sets DialogResult to true, which closes a window shown with
 * ShowDialog.
 */
using MelnoTec.Common.WPF;
using DevExpress.Xpf.Editors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Interaction logic for CreateEnumValue.xaml
	/// </summary>
	internal partial class CreateEnumValue : Window, INotifyPropertyChanged
	{
		public CreateEnumValue()
		{
			DataContext = this;
			InitializeComponent();
			Loaded += OnLoaded;
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		void OnLoaded(object sender, RoutedEventArgs args)
		{
			Keyboard.Focus(nameInput);
		}

		private string? _value;
		public string? Value { 
			get { return _value; } 
			set { _value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))); }
		}

		private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void New_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Null and empty both disable the command, but whitespace-only text enables it.
			e.CanExecute = !string.IsNullOrEmpty(Value);
		}
	}
}
