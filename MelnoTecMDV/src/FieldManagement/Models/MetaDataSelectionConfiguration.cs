/*
 * Edits a selection field's configuration, stored as XML of SelectionConfiguration: a list of
 * values with optional icons, a sort order, a display mode and whether custom input is allowed.
 * The constructor deserializes the XML into the Values collection and gives each entry its array
 * index as Position; GetConfig serializes the list back in Position order. Position holds the
 * custom order. In Custom sort mode, every change to Values renumbers Position to match the list
 * index, while SortValues reorders the list in place with that renumbering switched off.
 * HasChanges compares against the deserialized m_Config.
 */
using TorroNix.Models;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using static MelnoTec.Common.tr;

namespace TorroNix.FieldManagement.Models
{
    internal class MetaDataSelectionConfiguration : ViewModelBase, IConfigModel
    {
        protected IParentWindow m_ParentWindow;
        protected SelectionConfiguration m_Config;
        /// <summary>
        /// Gates the renumbering in Values_CollectionChanged; it is false while SortValues moves
        /// entries.
        /// </summary>
        bool m_UpdatePositions;

        public MetaDataSelectionConfiguration(IParentWindow parentWindow, bool isReadOnly, string config)
        {
            IsReadOnly = isReadOnly;
            m_ParentWindow = parentWindow;
            ShowDisplayMode = true;

            if (!string.IsNullOrEmpty(config))
            {
                // Invalid XML is logged, and the dialog falls back to an empty default
                // configuration.
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(SelectionConfiguration));
                    m_Config = (SelectionConfiguration)ser.Deserialize(new StringReader(config));
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            if (m_Config == null)
                m_Config = new SelectionConfiguration();

            Values = new ObservableCollection<SelectionEntry>();
            Values.CollectionChanged += Values_CollectionChanged;

            SelectedValues = new ObservableCollection<SelectionEntry>();

            // Values and Images are parallel arrays; a missing or shorter Images array leaves the
            // remaining entries without an icon.
            if (m_Config.Values != null)
            {
                for (int i = 0; i < m_Config.Values.Length; i++)
                    Values.Add(new SelectionEntry(m_Config.Values[i], 
                        (m_Config.Images?.Length > i) ? m_Config.Images[i] : null, false, i));
            }
            // Setting SortOrder also sets AllowDragDrop and sorts Values; it runs after Values is
            // filled so the loaded entries are ordered for display.
            DisplayMode = m_Config.DisplayMode;
            SortOrder = m_Config.SortOrder;
            AllowCustom = m_Config.AllowCustom;

            m_UpdatePositions = true;
        }

        public IHelperService HelperService
        {
            get { return this.GetService<IHelperService>(); }
        }

        /// <summary>
        /// In Custom order the list order is the stored order. After any add, insert, remove or
        /// move, such as a drag-drop, each entry's Position is set to its index.
        /// </summary>
        private void Values_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (m_UpdatePositions)
            {
                if (SortOrder == ValueSortOrder.Custom)
                {
                    for (int i = 0; i < Values.Count; i++)
                        Values[i].Position = i;
                }
            }
        }

        #region Properties --> Done
        /// <summary>
        /// returns True if minimum one entry exists and every entry has a text
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Values.Count <= 0)
                    return false;

                return Values.All(a => !string.IsNullOrEmpty(a.Text));
            }
        }
        /// <summary>
        /// Returns true if changes on dialog has been done
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // The settings are compared with the loaded configuration first, then the entry
                // count with the stored array length, then each entry's own HasChanges.
                if (AllowCustom != m_Config.AllowCustom)
                    return true;

                if (SortOrder != m_Config.SortOrder)
                    return true;

                if (DisplayMode != m_Config.DisplayMode)
                    return true;

                if (Values.Count != m_Config.Values?.Length)
                    return true;

                if (Values.Any(a => a.HasChanges))
                    return true;

                return false;
            }
        }
        public ObservableCollection<SelectionEntry> Values
        {
            get { return GetValue<ObservableCollection<SelectionEntry>>(); }
            set { SetValue(value); }
        }
        public ObservableCollection<SelectionEntry> SelectedValues
        {
            get { return GetValue<ObservableCollection<SelectionEntry>>(); }
            set { SetValue(value); }
        }
        public IEnumerable<AvailableSortOrder> SortOrders
        {
            get
            {
                // Fresh arrays with translated names are built on every read.
                return new AvailableSortOrder[]
                {
                    new AvailableSortOrder { Name = _("Custom"), SortOrder = ValueSortOrder.Custom },
                    new AvailableSortOrder { Name = _("Natural"), SortOrder = ValueSortOrder.Natural },
                    new AvailableSortOrder { Name = _("Alphanumeric"), SortOrder = ValueSortOrder.Alphanumeric }
                };
            }
        }
        public IEnumerable<AvailableDisplayMode> DisplayModes
        {
            get
            {
                return new AvailableDisplayMode[]
                {
                    new AvailableDisplayMode { Name = _("Text only"), DisplayMode = DisplayMode.TextOnly },
                    new AvailableDisplayMode { Name = _("Icon only"), DisplayMode = DisplayMode.ImageOnly },
                    new AvailableDisplayMode { Name = _("Icon and text"), DisplayMode = DisplayMode.ImageAndText },
                };
            }
        }
        public bool AllowCustom
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool AllowDragDrop
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public ValueSortOrder SortOrder
        {
            get { return GetValue<ValueSortOrder>(); }
            set
            {
                // Drag-drop reordering is enabled only in Custom order. Every assignment re-sorts
                // Values, even when the value is unchanged.
                SetValue(value);
                if (value == ValueSortOrder.Custom)
                    AllowDragDrop = true;
                else
                    AllowDragDrop = false;

                SortValues();
            }
        }
        public DisplayMode DisplayMode
        {
            get { return GetValue<DisplayMode>(); }
            set { SetValue(value); }
        }
        public bool IsReadOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool ShowDisplayMode
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        #endregion // Properties
        public int DefaultHeight
        {
            get { return 420; }
        }
        public string GetConfig()
        {
            try
            {
                // Entries are written in Position order, not display order, so a Natural or
                // Alphanumeric list still keeps its custom order. Images and Values stay parallel
                // by index.
                List<SelectionEntry> entries = new List<SelectionEntry>(Values);
                entries.Sort(ComparePositions);

                XmlSerializer ser = new XmlSerializer(typeof(SelectionConfiguration));
                SelectionConfiguration config = new SelectionConfiguration();
                config.Images = entries.Select(a => a.ImageName).ToArray();
                config.Values = entries.Select(a => a.Text).ToArray();
                config.AllowCustom = AllowCustom;
                config.SortOrder = SortOrder;
                config.DisplayMode = DisplayMode;

                StringWriter sw = new StringWriter();
                ser.Serialize(sw, config);
                return sw.ToString();
            }
            catch (Exception ex)
            {
                // Serialization errors are logged, and an empty string is returned.
                Logging.WriteException(ex);
            }
            return string.Empty;
        }

        #region Commands
        #region Add
        [Command]
        public void Add()
        {
            AddItem();
        }
        public bool CanAdd()
        {
            return !IsReadOnly;
        }
        #endregion // Add
        #region Delete from collection
        [Command]
        public void Remove()
        {
            var toDelete = SelectedValues.ToArray();
            SelectedValues.Clear();
            foreach (var item in toDelete)
                Values.Remove(item);

            // Renumbers the remaining entries 0..n-1 in their old Position order to close gaps;
            // for example, positions 0,1,2,3 with 1 removed become 0,1,2.
            List<SelectionEntry> entries = new List<SelectionEntry>(Values);
            entries.Sort(ComparePositions);
            for (int i = 0; i < entries.Count; i++)
                entries[i].Position = i;
        }
        public bool CanRemove()
        {
            return !IsReadOnly && SelectedValues.Count > 0;
        }
        #endregion //Remove command for collection
        /// <summary>
        /// The default entry dialog asks for a name and an icon; the multiple-selection subclass
        /// overrides it.
        /// </summary>
        protected virtual void AddItem()
        {
            IconNameSelection dialog = new IconNameSelection();
            IconNameSelectionModel model = new IconNameSelectionModel(string.Empty, dialog, true);
            model.WithNameEditor = true;
            model.Name = string.Empty;
            dialog.DataContext = model;

            if (m_ParentWindow.HostDialog(dialog) == true)
                AddItem(model.Name, model.SelectedIconName);
        }
        protected void AddItem(string value, string imageName = null)
        {
            // The new entry goes right after the selected entry with the highest list index, or at
            // the end when nothing is selected. For example, with Values A,B,C and B selected,
            // newPosition is 2, C's Position moves to 3, and the new entry is inserted at index 2
            // with Position 2.
            int newPosition = -1;
            if (SelectedValues.Count > 0)
                newPosition = SelectedValues.Max(a => Values.IndexOf(a) + 1);

            var entry = new SelectionEntry(value, imageName ?? string.Empty, true, (newPosition == -1) ? Values.Count : newPosition);
            // With newPosition -1 no position is incremented; the new entry is not affected
            // because it is not yet in Values.
            foreach (var entryToIncrease in Values.Where(a => newPosition != -1 && a.Position >= newPosition))
                entryToIncrease.Position++;

            if (newPosition == -1)
                Values.Add(entry);
            else
                Values.Insert(newPosition, entry);

            // In Natural or Alphanumeric order the new entry moves to its sorted place, and the
            // selection then holds only the new entry.
            if (SortOrder != ValueSortOrder.Custom)
                SortValues();

            SelectedValues.Clear();
            SelectedValues.Add(entry);
        }
        #endregion // Commands

        //  Dialog for help
        private static ShowHtml s_HelpDialog;
        #region Command
        [Command]
        public void ShowSortOrderHelp()
        {
            // One help window is shared by all instances of this class and its subclass. It is
            // created on the first call, restored and activated on later calls, and forgotten when
            // closed.
            if (s_HelpDialog == null)
            {
                s_HelpDialog = new ShowHtml()
                {
                    Title = _("Explanation for mask edit for Meta Data"),
                    HTMLResourceName = "DMSManager.MetaDataSelectionSortOrder.html",
                    Height = 350
                };
                s_HelpDialog.Owner = HelperService?.CurrentWindow;
                s_HelpDialog.Show();
                s_HelpDialog.Closed += helpDialog_Closed;
            }
            if (s_HelpDialog.WindowState == WindowState.Minimized)
                s_HelpDialog.WindowState = WindowState.Normal;

            s_HelpDialog.Activate();
        }

        public bool CanShowSortOrderHelp()
        {
            return !IsReadOnly;
        }

        private void helpDialog_Closed(object sender, EventArgs e)
        {
            s_HelpDialog = null;
        }
        #endregion //Command for dialog

        /// <summary>
        /// Reorders Values in place with Move, so the same collection instance and its subscribers
        /// are kept. Renumbering is off during the moves, because in Custom order it would
        /// otherwise rewrite positions mid-sort. Errors are ignored, and renumbering is always
        /// switched back on.
        /// </summary>
        private void SortValues()
        {
            if (Values == null)
                return;

            try
            {
                m_UpdatePositions = false;

                List<SelectionEntry> entries = new List<SelectionEntry>(Values);
                entries.Sort(CompareValues);
                // After step i, indexes 0..i hold the sorted prefix. For example, Alphanumeric
                // [C,A,B] becomes [A,C,B] when A moves from 1 to 0, then [A,B,C] when B moves from
                // 2 to 1, and C stays.
                for (int i = 0; i < entries.Count; i++)
                {
                    int oldIndex = Values.IndexOf(entries[i]);
                    Values.Move(oldIndex, i);
                }
            }
            catch
            {
            }
            finally
            {
                m_UpdatePositions = true;
            }
        }
        /// <summary>
        /// Null entries sort first. Custom order compares Position; the other orders compare Text,
        /// with null treated as empty. Natural uses Win32.StrCmpLogicalW, and Alphanumeric uses
        /// culture-sensitive string.CompareTo.
        /// </summary>
        private int CompareValues(SelectionEntry x, SelectionEntry y)
        {
            if ((object)x == null && (object)y == null)
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            if (SortOrder == ValueSortOrder.Custom)
                return x.Position.CompareTo(y.Position);

            string sx = x.Text ?? string.Empty;
            string sy = y.Text ?? string.Empty;

            if (SortOrder == ValueSortOrder.Natural)
                return Win32.StrCmpLogicalW(sx, sy);

            return sx.CompareTo(sy);
        }
        /// <summary>
        /// This position-only order is used by GetConfig and Remove, whatever SortOrder is
        /// selected.
        /// </summary>
        private int ComparePositions(SelectionEntry x, SelectionEntry y)
        {
            if ((object)x == null && (object)y == null)
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            return x.Position.CompareTo(y.Position);
        }
    }
}
