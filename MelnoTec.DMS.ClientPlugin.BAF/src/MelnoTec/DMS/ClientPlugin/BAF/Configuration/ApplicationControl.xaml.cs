/*
 * Code-behind for an application view, plus its view model. The model wraps one ConfApplication
 * and swaps it in through Update, which refreshes every binding. It exposes the DevExpress helper
 * service for dialogs until Detach clears the service container.
 */
using MelnoTec.BAF.Connection;
using DevExpress.Mvvm;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration;

/// <summary>
/// Interaction logic for ApplicationControl.xaml
/// </summary>
public partial class ApplicationControl : UserControl
{
    public ApplicationControl()
    {
        InitializeComponent();
    }
}

internal class ApplicationControlModel : ViewModelBase
{
    private ConfApplication? m_app;
    private ConfigTree m_mgr;

    public ApplicationControlModel(ConfigTree mgr, ConfApplication app)
    {
        m_mgr = mgr;
        m_app = app;
    }

    internal MelnoTec.SME.GUI.ISMEHelperService HelperService => this.GetService<MelnoTec.SME.GUI.ISMEHelperService>();

    public void Detach()
    {
        ServiceContainer?.Clear();
    }

    public bool IsEditable { get => GetValue<bool>(); set => SetValue(value); }

    public ConfApplication? Application => m_app;

    public void Update(ConfApplication app)
    {
        m_app = app;
        // Raising change for all properties makes bindings on Application re-read the swapped
        // object.
        RaisePropertiesChanged();
    }
}
