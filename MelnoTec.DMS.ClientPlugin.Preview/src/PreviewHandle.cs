/*
 * Holds the UI element a Previewer builds for a model so the host can show it through IPreview,
 * and drops the reference on Dispose.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using Timers = System.Timers;
using DXMessageBox = DevExpress.Xpf.Core.DXMessageBox;
using DataFormats = System.Windows.Forms.DataFormats;
using DataObject = System.Windows.Forms.DataObject;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
internal sealed class PreviewHandle : IPreview, IDisposable
{
    private PreviewPlugin.Previewer previewer;
    private UIElement control;
    public PreviewHandle(PreviewPlugin.Previewer previewer, PreviewModelBase model, UIElement element = null)
    {
        this.previewer = previewer;
        // The view is built once, when the handle is made; element is passed through to GetView
        // and is null unless given.
        SetControl(previewer.GetView(model, element));
    }
    public UIElement Control
    {
        get
        {
            return control;
        }
    }
    /// <summary>
    /// Replaces the element Control returns, with no effect on the previous element.
    /// </summary>
    public void SetControl(UIElement element)
    {
        control = element;
    }
    /// <summary>
    /// Only clears the reference; neither the element nor the previewer is disposed here.
    /// </summary>
    public void Dispose()
    {
        SetControl(null);
    }
}
