/*
 * An app window that remembers the ConnectionAddon it was made for; AddonId yields null when the
 * parameterless constructor was used.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.DMS.ClientPlugin.BAF.Views;

internal class ConnectionAppWindow : AppWindow, IConnectionAppWindow
{
    private ConnectionAddon addon;
    public ConnectionAppWindow()
    {
    }

    internal ConnectionAppWindow(ConnectionAddon addon, string type) : base(type)
    {
        this.addon = addon;
    }

    protected ConnectionAddon GetAddon()
    {
        return addon;
    }

    public string AddonId => addon?.AddonId;
}
