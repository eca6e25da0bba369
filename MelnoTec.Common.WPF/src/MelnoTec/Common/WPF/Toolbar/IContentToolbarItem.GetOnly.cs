/*
 * Read-only description of templated toolbar content: its template, space filling and alignment.
 */
using System.Windows.Controls;
using System.Windows;

namespace MelnoTec.Common.WPF.Toolbar
{
    public interface IContentToolbarItem
    {
        DataTemplate ContentTemplate { get; }

        bool FillSpace { get; }
        
        HorizontalAlignment ContentAlignment { get; }
    }

}
