/*
 * View model for the simple task dialog: title, action text, an optional check box and an ordered
 * list of entries. The dialog's Result starts as Cancel, and a button added through AddControl
 * overwrites it before closing the window through the helper service.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.ObjectModel;

namespace MelnoTec.Common.WPF.Models
{
    public class SimpleTaskDialogModel : ViewModelBase
    {
        private ObservableCollection<SimpleTaskControl> m_Controls = new ObservableCollection<SimpleTaskControl>();

        public SimpleTaskDialogModel(string title)
        {
            Title = title;
            // The default action text is passed through tr._ before display.
            ButtonText = tr._("Apply");
            // Stays Cancel if the window is closed without pressing any added button.
            Result = SimpleTaskResult.Cancel;
        }

        public IHelperService HelperService
        {
            get { return GetService<IHelperService>(); }
        }

        public SimpleTaskResult Result
        {
            get { return GetValue<SimpleTaskResult>(); }
            set { SetValue(value); }
        }

        public string Title
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ButtonText
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string CheckBoxText
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool CheckBoxVisible
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool CheckBoxChecked
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public ObservableCollection<SimpleTaskControl> Controls
        {
            get { return m_Controls; }
        }

        [Command]
        public void Close()
        {
            // With no IHelperService available the call does nothing.
            HelperService?.CloseWindow();
        }

        /// <summary>
        /// Entries appear in the order they are added. A button is given a command here, so
        /// CloseAction must be assigned by this method for the button to close the dialog.
        /// </summary>
        public void AddControl(SimpleTaskControl control)
        {
            if (control is SimpleTaskButton)
            {
                SimpleTaskButton btn = control as SimpleTaskButton;
                btn.CloseAction = new DelegateCommand(() => 
                {
                    // The button's Result is read when it is clicked, not when it is added, and is
                    // copied before Close so the dialog's Result is set once the window closes.
                    Result = btn.Result;
                    Close();
                });
            }

            m_Controls.Add(control);
        }
    }
}
