using System.Windows;
using System.Windows.Controls;


#region Using Directives

#endregion


namespace MelnoTec.Common.WPF.TreeView
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Control whose look is defined by its default style.
    /// </summary>
    public class DynColumnTextWithWaitIndicator : UserControl
    {
        #region Constructors

        /// <summary>
        ///     Registers the default style key of the control.
        /// </summary>
        static DynColumnTextWithWaitIndicator()
        {
            // Points the default style key at this type, so its look comes from the default style;
            // without a matching style nothing is shown.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DynColumnTextWithWaitIndicator), new FrameworkPropertyMetadata(typeof(DynColumnTextWithWaitIndicator)));
        }

        #endregion
    }
}
