/*
 * Adds RestoreId and RestoreParameters, matching the string pair IConnectionAddon.RestoreWindow
 * accepts.
 */
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IFavoriteAppWindow : IConnectionAppWindow, INotifyPropertyChanged
    {
        string RestoreId { get; }

        string RestoreParameters { get; }
    }
}
