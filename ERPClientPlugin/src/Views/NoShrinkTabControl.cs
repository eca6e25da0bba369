/*
 * Tab control that keeps its size from shrinking when tabs are switched and keeps the selected
 * tab's Name in sync with SelectedItemName in both directions. On each selection change it raises
 * MinHeight and MinWidth to the current actual size. A selected index change writes the tab's Name
 * into SelectedItemName. Setting SelectedItemName from outside selects the first tab with that
 * Name. A flag keeps the first path from re-triggering the second.
 */
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    internal class NoShrinkTabControl : DXTabControl
    {
        /// <summary>
        /// True only while OnSelectedIndexChanged writes SelectedItemName, so the property callback
        /// can tell its own update from an outside one.
        /// </summary>
        private bool _indexChangeByNamePropChange = false;

        private string _guid = Guid.NewGuid().ToString();

        public NoShrinkTabControl()
        {
        }

        protected override void OnSelectedItemChanged(object oldValue, object newValue)
        {
            base.OnSelectedItemChanged(oldValue, newValue);

            if (LimitHeight)
            {
                // ActualHeight still holds the size from the last layout pass, the one before the
                // new tab appears, so the minimum only ratchets upward. Example: 300 tall on tab A
                // sets MinHeight 300; tab B then grows to 400, and switching back sets MinHeight
                // 400.
                MinHeight = ActualHeight;
            }

            if (LimitWidth)
            {
                MinWidth = ActualWidth;
            }
        }

        /// <summary>
        /// Defaults to true, so height is pinned on every tab switch unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty LimitHeightProperty =
            DependencyProperty.Register("LimitHeight", typeof(bool), typeof(NoShrinkTabControl), new PropertyMetadata(true));
        public bool LimitHeight
        {
            get
            {
                return (bool)GetValue(LimitHeightProperty);
            }
            set
            {
                SetValue(LimitHeightProperty, value);
            }
        }

        public static readonly DependencyProperty LimitWidthProperty =
            DependencyProperty.Register("LimitWidth", typeof(bool), typeof(NoShrinkTabControl), new PropertyMetadata(true));
        public bool LimitWidth
        {
            get
            {
                return (bool)GetValue(LimitWidthProperty);
            }
            set
            {
                SetValue(LimitWidthProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedItemNameProperty =
            DependencyProperty.Register("SelectedItemName", typeof(string), typeof(NoShrinkTabControl), new PropertyMetadata(null, OnSelectedItemNameChanged));
        public string SelectedItemName
        {
            get
            {
                return (string)GetValue(SelectedItemNameProperty);
            }
            set
            {
                SetValue(SelectedItemNameProperty, value);
            }
        }

        private static void OnSelectedItemNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NoShrinkTabControl tabControl = ((NoShrinkTabControl)d);

            // Select the tab with the given name unless the change came from the tab selection itself
            if (!string.IsNullOrEmpty(e.NewValue as string) && !tabControl._indexChangeByNamePropChange)
            {
                tabControl.SelectItem(tabControl.Items.Cast<object>().FirstOrDefault(x => tabControl.GetTabItem(x).Name == (string)e.NewValue));
            }
        }

        protected override void OnSelectedIndexChanged(int oldValue, int newValue)
        {
            base.OnSelectedIndexChanged(oldValue, newValue);
            // Without the flag, writing SelectedItemName would run the callback and select the tab
            // again from inside its own selection change.
            _indexChangeByNamePropChange = true;

            // An index of -1 means no tab is selected, which clears the name to null.
            if (newValue >= 0)
            {
                SelectedItemName = GetTabItem(newValue).Name;
            }
            else
            {
                SelectedItemName = null;
            }

            _indexChangeByNamePropChange = false;
        }
    }
}
