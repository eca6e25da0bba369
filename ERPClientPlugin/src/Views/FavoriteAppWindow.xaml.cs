/*
 * An app window that adds two string dependency properties, RestoreId and RestoreParameters, and
 * reports their changes through INotifyPropertyChanged. Both properties share one static change
 * callback. The callback raises PropertyChanged with the dependency property's registered name as
 * the property name.
 */
using System.ComponentModel;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views { public class FavoriteAppWindow : ConnectionAppWindow, IFavoriteAppWindow, System.ComponentModel.INotifyPropertyChanged
{
    public FavoriteAppWindow() : base()
    {
    }

    internal FavoriteAppWindow(ConnectionAddon addon, string type) :
            base(addon, type)
    {
    }

    /// <summary>
    /// RestoreParamProperty is registered under the name RestoreParameters, so the raised event
    /// name matches the CLR property and not the field.
    /// </summary>
    public static readonly DependencyProperty RestoreIdProperty = DependencyProperty.Register("RestoreId", typeof(string),
        typeof(FavoriteAppWindow), new FrameworkPropertyMetadata(null, PropertyChangedHandler)); public static readonly
        DependencyProperty RestoreParamProperty = DependencyProperty.Register("RestoreParameters", typeof(string), typeof(FavoriteAppWindow),
        new FrameworkPropertyMetadata(null, PropertyChangedHandler));

    private static void PropertyChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The callback is static and shared by both properties, so it casts back to the instance
        // to raise that window's event.
        var sender = d as FavoriteAppWindow;
        if (sender != null)
            sender.PropertyChanged?.Invoke(sender, new System.ComponentModel.PropertyChangedEventArgs(e.Property.Name));

    }
    public string RestoreParameters
    {
        get
        {
            return (string)this.GetValue(RestoreParamProperty);
        }
        set
        { 
            this.SetValue(RestoreParamProperty, value);
        }
    }


    public string RestoreId
    {
        get
        {
            return (string)this.GetValue(RestoreIdProperty);
        }
        set
        {
            this.SetValue(RestoreIdProperty, value);
        }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
}
}
