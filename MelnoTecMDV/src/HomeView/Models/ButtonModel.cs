using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.HomeView.Models
{
    /// <summary>A button of the home view's tool bars and menus; with SubItems it opens a menu.</summary>
    internal class ButtonModel : ViewModelBase
    {
        public string Text { get => GetValue<string>(); set => SetValue(value); }
        public string IconName { get => GetValue<string>(); set => SetValue(value); }
        public bool AlignRight { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public ICommand Command { get => GetValue<ICommand>(); set => SetValue(value); }
        public ObservableCollection<object> SubItems { get => GetValue<ObservableCollection<object>>(); set => SetValue(value); }
        public virtual bool IsSeparator => false;

        public ButtonModel()
        {
            IsEnabled = true;
        }

        /// <summary>The command runs the action; a failure is logged and shown in the window instead of escaping.</summary>
        public void SetSafeCommand(IParentWindow parentWindow, Action action, Func<bool> canExecute = null)
        {
            Command = new DelegateCommand(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(parentWindow, ex.Unwrap().Message);
                }
            }, canExecute ?? (() => true));
        }
    }

    /// <summary>A separator between the buttons of a menu.</summary>
    internal class BarButtonSeparator : ButtonModel
    {
        public BarButtonSeparator()
        {
            IsEnabled = false;
        }

        public override bool IsSeparator => true;
    }
}
