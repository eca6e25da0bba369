using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    /// <summary>
    /// A document field as the dialog's commands and scripts use it.
    /// </summary>
    internal interface IDocumentValueModel
    {
        string Value { get; }
        bool CreateFile { get; set; }
        bool UpdateFile { get; set; }
        bool CreateVersion { get; set; }
        bool HasCheckout { get; }
        ICommand ResetCommand { get; }
        ICommand ScriptOpenFileCommand { get; }
        ICommand ScriptEditFileCommand { get; }
        ICommand ScriptPerformOcrCommand { get; }
        bool ScriptCanCreateFile { get; }
        bool ScriptCanUpdateFile { get; }
        bool ScriptCanCreateVersion { get; }
        bool ScriptCanAssignFile { get; }
        bool CanPrintFileScript { get; }
        bool CanSendMailScript { get; }
        bool PrintFileScript();
        bool SendMailScript();
        bool CanStopCheckoutScript();
        void StopCheckoutScript();
        void SetFile(string link);
    }

    /// <summary>
    /// A directory field as the dialog's commands and scripts use it.
    /// </summary>
    internal interface IDirectoryValueModel
    {
        string Value { get; }
        ICommand ResetDirectoryCommand { get; }
        ICommand ScriptCreateDirectoryCommand { get; }
        bool CanAssignDirectory();
        void AssignDirectory(string link);
    }

    /// <summary>
    /// A control of a record dialog as its scripts see it.
    /// </summary>
    internal interface IJSControlWrapper
    {
        Func<Dispatcher> GetDispatcher { get; set; }
        void Reload();
        void Reset();
    }

    /// <summary>
    /// An object whose value scripts read and write as a whole.
    /// </summary>
    public interface IPropertyBagObject
    {
        object Value { get; set; }
    }
}
