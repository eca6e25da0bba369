using System;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Old style preview
    /// </summary>
    public interface IPreview : IDisposable
    {
        /// <summary>
        /// Element the host places in its preview area.
        /// </summary>
        UIElement Control { get; }
    }
}
