/*
 * Extends HelperService with an Id built from its window handle and routes
 * IParentWindow.ShowMessage to the base message box.
 */
#region Usings
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Controls;
using DevExpress.Xpf.Core.DataProcessing;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

#endregion

namespace MelnoTec.SME.GUI
{
    public class SMEHelperService : HelperService, ISMEHelperService
    {
        /// <summary>
        /// Instances with different handles get different Ids.
        /// </summary>
        public string Id => "SMEHelperService " + base.Handle.ToString();

        MessageBoxResult IParentWindow.ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult) => base.ShowMessage(messageBoxText, caption, button, image, defaultResult);
    }

}
