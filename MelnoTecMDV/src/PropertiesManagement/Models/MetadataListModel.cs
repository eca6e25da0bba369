/*
 * Tracks the widths of a metadata list's layout columns and uses them to choose a wide or narrow
 * display mode. It then pushes that mode, a label width cap and the raw-data flag onto every
 * MetadataWrapper in LineItems. Size-changed commands from the view feed the width properties.
 * Changes to TotalWidth and LabelWidth rerun the mode choice, while MultiEditWidth and
 * RemainingWidth are only stored and read at the next run.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TorroNix.PropertiesManagement.Models.Editors;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

namespace TorroNix.PropertiesManagement.Models
{
    internal class MetadataListModel : ViewModelBase
    {
        /// <summary>
        /// Set while SelectDisplayMode runs, so that width changes raised by its own updates to the
        /// items do not start a nested recalculation.
        /// </summary>
        private bool m_suspendDisplayCalculation;
        private static readonly double m_minimumEditorSize = 325;
        private static readonly double m_maximumLabelSize = 325;
        /// <summary>
        /// Hysteresis band around the editor size: wide mode turns on only at 345 free units and
        /// turns off only below 305, so a width hovering near 325 does not flip the mode back and
        /// forth.
        /// </summary>
        private static readonly double m_editorModeSwitchInterval = 20;

        public MetadataListModel(bool rawData = false)
        {
            // With LineItems still unset, this only stores the flag; items receive it when
            // LineItems is assigned.
            ShowRawFieldData = rawData;
        }

        public ObservableCollection<MetadataWrapper> LineItems
        {
            get { return GetValue<ObservableCollection<MetadataWrapper>>("LineItems"); }
            // Assigning a new list reapplies both the display mode and the data format, so new
            // items pick up the current settings.
            set { SetValue(value, UpdateLineItems, "LineItems"); }
        }

        public bool ShowRawFieldData
        {
            get { return GetValue<bool>("ShowRawFieldData"); }
            set { SetValue(value, SelectDataFormat, "ShowRawFieldData"); }
        }

        public bool WideDisplayMode
        {
            get { return GetValue<bool>("WideDisplayMode"); }
            private set { SetValue(value, "WideDisplayMode"); }
        }

        public double MultiEditWidth
        {
            get { return GetValue<double>("MultiEditWidth"); }
            set { SetValue(value, "MultiEditWidth"); }
        }

        public double LabelWidth
        {
            get { return GetValue<double>("LabelWidth"); }
            // Only TotalWidth and LabelWidth rerun the mode choice from their setters.
            set { SetValue(value, SelectDisplayMode, "LabelWidth"); }
        }

        public double RemainingWidth
        {
            get { return GetValue<double>("RemainingWidth"); }
            set { SetValue(value, "RemainingWidth"); }
        }

        public double TotalWidth
        {
            get { return GetValue<double>("TotalWidth"); }
            set { SetValue(value, SelectDisplayMode, "TotalWidth"); }
        }

        [Command]
        public void UpdateMultiEditWidth(SizeChangedEventArgs args)
        {
            MultiEditWidth = args.NewSize.Width;
        }

        [Command]
        public void UpdateLabelWidth(SizeChangedEventArgs args)
        {
            LabelWidth = args.NewSize.Width;
        }

        [Command]
        public void UpdateRemainingWidth(SizeChangedEventArgs args)
        {
            RemainingWidth = args.NewSize.Width;
        }

        [Command]
        public void UpdateTotalWidth(SizeChangedEventArgs args)
        {
            TotalWidth = args.NewSize.Width;
        }

        private void UpdateLineItems()
        {
            SelectDisplayMode();
            SelectDataFormat();
        }

        private void SelectDisplayMode()
        {
            // A missing or empty list has nothing to lay out, and the mode stays as it was.
            if (LineItems == null || !LineItems.Any())
            {
                return;
            }

            if (m_suspendDisplayCalculation)
            {
                return;
            }

            m_suspendDisplayCalculation = true;

            try {
                if (WideDisplayMode)
                {
                    // Free space is the total width minus the multi-edit and label columns.
                    // Example: already wide with 900 total, 200 multi-edit and 380 label gives
                    // 320, which is at least 305, so it stays wide; starting from narrow, the same
                    // 320 would need 345 and stays narrow.
                    WideDisplayMode = TotalWidth - MultiEditWidth - LabelWidth >=
                    m_minimumEditorSize - m_editorModeSwitchInterval;
                }
                else
                {
                    WideDisplayMode = TotalWidth - MultiEditWidth - LabelWidth >=
                    m_minimumEditorSize + m_editorModeSwitchInterval;
                }

                if (LineItems != null && LineItems.Any())
                {
                    // In wide mode labels are capped at 325. In narrow mode a label may take the
                    // whole width left of the multi-edit column less a 10-unit margin, e.g. 600 -
                    // 200 - 10 = 390.
                    var maxWidth = WideDisplayMode ? m_maximumLabelSize : TotalWidth - MultiEditWidth - 10;

                    foreach (var item in LineItems)
                    {
                        item.WideDisplayMode = WideDisplayMode;
                        item.MaxLabelWidth = maxWidth;
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception while updating items does not leave
                // recalculation switched off.
                m_suspendDisplayCalculation = false;
            }
        }

        private void SelectDataFormat()
        {
            if (LineItems != null && LineItems.Any())
            {
                foreach (var item in LineItems)
                {
                    item.ShowRawFieldData = ShowRawFieldData;
                }
            }
        }
    }
}
