/*
 * Shows message boxes for scripts and turns the user's answer into a value scripts can use. Every
 * public method goes through ShowMessage, which prefers the edit model's MessageBoxService, falls
 * back to the entity container's parent window, and throws when neither is available. The dialog
 * is shown synchronously through the model's dispatcher, so the script waits until the user
 * answers. show* methods offer only OK. ask* methods return true for Yes and false otherwise.
 * askCancel* methods return null for Cancel or for any result other than Yes or No.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Mvvm;
using Microsoft.ClearScript;
using System;
using System.Dynamic;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JavaScriptMessageBoxHelper
    {
        EntityEditModel m_model;

        internal JavaScriptMessageBoxHelper(EntityEditModel model)
        {
            m_model = model;
        }

        [ScriptMember("showInfo")]
        public void ShowInfo(string message, string title = "Information")
        {
            ShowMessage(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        [ScriptMember("showWarning")]
        public void ShowWarning(string message, string title = "Warnung")
        {
            ShowMessage(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        [ScriptMember("showError")]
        public void ShowError(string message, string title = "Fehler")
        {
            ShowMessage(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        [ScriptMember("askInfo")]
        public bool AskInfo(string message, string title = "Information")
        {
            return ShowMessage(message, title, MessageBoxButton.YesNo, MessageBoxImage.Information).GetValueOrDefault();
        }

        [ScriptMember("askWarning")]
        public bool AskWarning(string message, string title = "Warnung")
        {
            return ShowMessage(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning).GetValueOrDefault();
        }

        [ScriptMember("askError")]
        public bool AskError(string message, string title = "Fehler")
        {
            return ShowMessage(message, title, MessageBoxButton.YesNo, MessageBoxImage.Error).GetValueOrDefault();
        }

        [ScriptMember("askCancelInfo")]
        public bool? AskCancelInfo(string message, string title = "Information")
        {
            return ShowMessage(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
        }

        [ScriptMember("askCancelWarning")]
        public bool? AskCancelWarning(string message, string title = "Warnung")
        {
            return ShowMessage(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
        }

        [ScriptMember("askCancelError")]
        public bool? AskCancelkError(string message, string title = "Fehler")
        {
            return ShowMessage(message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Error);
        }

        private bool? ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage icon)
        {
            MessageBoxResult res = MessageBoxResult.Cancel;
            if (m_model?.MessageBoxService != null)
            {
                // Invoke rather than BeginInvoke, because res must be filled in before the result
                // is returned to the script.
                m_model.Dispatcher.Invoke(()=> { 
                    res = m_model.MessageBoxService.Show(message, title, button, icon);
                });
            }
            else if (m_model?.EntityContainer?.ParentWindow != null)
            {
                m_model.Dispatcher.Invoke(()=> { 
                    res = m_model.EntityContainer.ParentWindow.ShowMessage(message, title, button, icon, MessageBoxResult.None);
                });
            }
            else
            {
                // Also reached when m_model is null, since the null-conditional chains make both
                // checks above false.
                throw new Exception(tr._("Messagebox could not be displayed. No Parent window."));
            }
            // OK, Cancel and None all map to null, so the show* methods discard a null result and
            // GetValueOrDefault in the ask* methods turns it into false.
            if (res == MessageBoxResult.Yes)
                return true;
            else if (res == MessageBoxResult.No)
                return false;
            else return null;
        }
    }
}
