/*
 * Dialog model for entering a name. Save and cancel close the current window by setting its
 * DialogResult through the ISMEHelperService obtained from GetService.
 */
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class NameEditModel : ViewModelBase
	{
		public NameEditModel(string currentName)
		{
			Name = currentName;
			CancelCommand = new DelegateCommand(DoCancel);
			SaveCommand = new DelegateCommand(DoSave, CanSave);
		}

		public string Name
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

        public ISMEHelperService HelperService => GetService<ISMEHelperService>();

        public DelegateCommand SaveCommand { get; private set; }
		public DelegateCommand CancelCommand { get; private set; }

		private void DoSave()
		{
			HelperService.CurrentWindow.DialogResult = true;
		}

		/// <summary>
		/// An empty or null name disables Save.
		/// </summary>
		private bool CanSave() => !string.IsNullOrEmpty(Name);

		private void DoCancel()
		{
			// Close with cancel code
			HelperService.CurrentWindow.DialogResult = false;
		}
	}
}
