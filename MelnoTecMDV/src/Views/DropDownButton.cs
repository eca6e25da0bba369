/*
 * A button that opens and closes a PopupMenu placed below it. The press preview records whether
 * the menu was open and marks the press handled. The release preview then sets the opposite state.
 * Assigning DropDown gives the menu the button's DataContext and anchors it under the button.
 */
using System.Windows.Controls;
using System.Windows;
using static MelnoTec.Common.Logging;

namespace TorroNix.Views
{
    /// <summary>
    /// Button, der beim Klick ein PopupMenu unterhalb öffnet bzw. schließt.
    /// </summary>
    class DropDownButton : Button
    {
        public static readonly DependencyProperty DropDownProperty =
            DependencyProperty.Register(nameof(DropDown), typeof(DevExpress.Xpf.Bars.PopupMenu), typeof(DropDownButton),
                new UIPropertyMetadata(OnMenuChanged));

        public DropDownButton()
        {
            PreviewMouseLeftButtonDown += DropDownButton_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += DropDownButton_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// The menu's open state captured when the button is pressed; the release handler reads it
        /// to choose the new state.
        /// </summary>
        private bool m_state;

        private void DropDownButton_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DropDown is used here without a null check, so it must be set before the button is
            // clicked.
            DropDown.IsOpen = !m_state;
        }

        private void DropDownButton_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_state = DropDown.IsOpen;
            // Marking the preview press as handled keeps the routed press from reaching the
            // button's normal handling.
            e.Handled = true;
        }

        public DevExpress.Xpf.Bars.PopupMenu DropDown
        {
            get { return (DevExpress.Xpf.Bars.PopupMenu)GetValue(DropDownProperty); }
            set { SetValue(DropDownProperty, value); }
        }

        void MenuChanged()
        {
            if (DropDown != null)
            {
                // The DataContext is copied only when the menu is assigned, so a later DataContext
                // change on the button does not reach the menu through this method.
                DropDown.DataContext = DataContext;
                DropDown.PlacementTarget = this;
                DropDown.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            }
        }

        /// <summary>
        /// A property-change callback that runs whenever DropDown is assigned and forwards the
        /// change to the owning button instance.
        /// </summary>
        static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DropDownButton button)
            {
                button.MenuChanged();
            }
        }
    }
}
