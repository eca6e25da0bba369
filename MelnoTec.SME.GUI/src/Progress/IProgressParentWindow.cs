/*
 * Describes a parent window that can also own WinForms dialogs and that exposes a progress status
 * and its own parent.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Windows.Forms;

namespace MelnoTec.SME.GUI.Progress
{
    public interface IProgressParentWindow : IParentWindow, IWin32Window
    {
        Common.IProgressStatus Progress { get; }

        IParentWindow Parent { get; }
    }
}
