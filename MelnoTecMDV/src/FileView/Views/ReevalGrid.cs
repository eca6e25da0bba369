/*
 * A Grid that re-reads some of its bindings on demand. Whenever the Reevaluate value changes, its
 * callback pulls the bound source values for Visibility, Width, Height and IsLoading into the grid
 * again. Binding a changing value to Reevaluate therefore refreshes those four properties even
 * when their sources raise no change notification. WPF skips the callback when the new value
 * equals the old one.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorroNix.FileView.Views
{
    public class ReevalGrid : Grid
    {
        public ReevalGrid()
        {
        }

        public static readonly DependencyProperty ReevaluateProperty =
            DependencyProperty.Register(
                "Reevaluate", typeof(object), typeof(ReevalGrid),
                new PropertyMetadata(new PropertyChangedCallback(ReevaluateChanged)));

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register(
                "IsLoading", typeof(object), typeof(ReevalGrid),
                new PropertyMetadata(false));

        public object Reevaluate
        {
            get { return GetValue(ReevaluateProperty); }
            set { SetValue(ReevaluateProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        private static void ReevaluateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ReevalGrid grid)
            {
                // Each ?. skips any of these properties that has no binding on this grid, so such
                // properties keep their current values.
                grid.GetBindingExpression(VisibilityProperty)?.UpdateTarget();
                grid.GetBindingExpression(WidthProperty)?.UpdateTarget();
                grid.GetBindingExpression(HeightProperty)?.UpdateTarget();
                grid.GetBindingExpression(IsLoadingProperty)?.UpdateTarget();
            }
        }
    }
}
