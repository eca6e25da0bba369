using static MelnoTec.Common.tr;
using TorroNix.Config.Views;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorroNix.Config
{
    /// <summary>
    /// Manages the administration of general dms parameter.
    /// </summary>
    internal class ServerDmsParameterSettingsItem : ModelValuesItem
    {
        private SystemConnection m_connection;
        private Control m_editControl;
        /// <summary>
        /// Edited copies of the archive periods, bound to the grid; the server array is only
        /// replaced on save.
        /// </summary>
        public ObservableCollection<ArchiveTimespan> ArchiveTimespans { get; private set; } = new ObservableCollection<ArchiveTimespan>();

        // Values to see if the editing has changed
        private int m_lastNumVersionFields;
        private string m_lastDefaultVersionIncrease;
        private MelnoTec.DMS.Connection.Types.ArchiveTimespan[] m_lastTimespans;
        private EntryLock m_Lock;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="parent">parent configuration item</param>
        public ServerDmsParameterSettingsItem(ServerConfigItem parent) : base(parent, parent.Id + TreeIdSeperator + "DmsParameter", _("DMS parameter"))
        {
            m_connection = parent.Connection;
            // A weak handler, so the connection does not keep this item alive through its event.
            WeakEventManager<SystemConnection, EventArgs>.AddHandler(m_connection, nameof(m_connection.ConfigChanged), LoadConfigValues);

            IconName = "Calendar_16x16";
            // Shares its lock id with the user groups item.
            LockId = UserManagementItem.LockName;

            LoadConfigValues();
            InitModelValues();
        }

        /// <summary>
        /// Gets the <see cref="IGridExtensionService"/> for this control.
        /// </summary>
        public IGridExtensionService GridExtensionService => GetService<IGridExtensionService>();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                WeakEventManager<SystemConnection, EventArgs>.RemoveHandler(m_connection, nameof(m_connection.ConfigChanged), LoadConfigValues);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the index to order configurations items by.
        /// </summary>
        public override int SortIndex => 30;

        /// <summary>
        /// Gets the control to edit the DMS parameters.
        /// If needed, this control is created, otherwise the values are reloaded.
        /// </summary>
        public override FrameworkElement EditControl
        {
            get
            {
                if (m_editControl == null)
                {
                    m_editControl = new ServerDmsParameterSettings()
                    {
                        DataContext = this
                    };
                }
                else
                {
                    // Every access after the first reloads from the configuration, replacing any
                    // unsaved edits shown in the control.
                    this.LoadConfigValues();
                }
                return m_editControl;
            }
        }

        /// <summary>
        /// Gets chosen number of version fields to show.
        /// </summary>
        public int NumVersionFields
        {
            get { return GetValue<int>(); }
            set
            {
                if (SetValue(value))
                {
                    // Refreshes ShowIncMinor, ShowIncPatch and ShowIncBuild, which depend on this
                    // value.
                    RaisePropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Gets chosen number of major to increase.
        /// </summary>
        public uint IncMajor { get { return GetValue<uint>(); } set { SetValue(value); } }

        /// <summary>
        /// Gets chosen number of minor to increase.
        /// </summary>
        public uint IncMinor { get { return GetValue<uint>(); } set { SetValue(value); } }

        /// <summary>
        /// Gets chosen number of patch to increase.
        /// </summary>
        public uint IncPatch { get { return GetValue<uint>(); } set { SetValue(value); } }

        /// <summary>
        /// Gets chosen number of build to increase.
        /// </summary>
        public uint IncBuild { get { return GetValue<uint>(); } set { SetValue(value); } }


        /// <summary>
        /// The most recently selected timespan, may be <see langword="null"/>
        /// </summary>
        public ArchiveTimespan SelectedTimespan
        {
            get { return GetValue<ArchiveTimespan>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gets whether the minor increment is shown.
        /// </summary>
        public bool ShowIncMinor => NumVersionFields > 1;

        /// <summary>
        /// Gets whether the patch increment is shown.
        /// </summary>
        public bool ShowIncPatch => NumVersionFields > 2;

        /// <summary>
        /// Gets whether the build increment is shown.
        /// </summary>
        public bool ShowIncBuild => NumVersionFields > 3;

        /// <summary>
        /// Gets or sets the default version increment.
        /// </summary>
        CKVersion SelectedVersionIncrement
        {
            get
            {
                return new CKVersion(IncMajor, IncMinor, IncPatch, IncBuild);
            }
            set
            {
                // Null becomes all zeros, so the four increment values are never left unset.
                var newValue = value ?? CKVersion.Zero;
                IncMajor = newValue.Major;
                IncMinor = newValue.Minor;
                IncPatch = newValue.Patch;
                IncBuild = newValue.Build;
            }
        }

        /// <summary>
        /// Command to add an archive timespan
        /// </summary>
        [Command]
        public void AddArchiveTimespan()
        {
            // Starts at one year so a new entry passes the non-zero period check in PerformSave.
            var newItem = new ArchiveTimespan { Years = 1 };
            ArchiveTimespans.Add(newItem);
            SelectedTimespan = newItem;

            // Start editing directly
            GridExtensionService.EditSelectedRow();
        }

        /// <summary>
        /// Checks if archive timespans can be added
        /// </summary>
        public bool CanAddArchiveTimespan()
        {
            return true;
        }

        /// <summary>
        /// Removes the currently selected archive timespan
        /// </summary>
        [Command]
        public void RemoveArchiveTimespan()
        {
            ArchiveTimespan alternative = null;
            // With nothing selected, IndexOf returns -1 and index - 1 is out of range, but the
            // command's CanExecute requires a selection.
            int index = ArchiveTimespans.IndexOf(SelectedTimespan);
            if (index == 0)
            {
                // Either select next one if available or none
                if (ArchiveTimespans.Count > 1)
                {
                    // Removing the first entry selects the next one; any other entry selects the
                    // previous one, e.g. removing index 2 selects index 1.
                    alternative = ArchiveTimespans[1];
                }
            }
            else
            {
                alternative = ArchiveTimespans[index - 1];
            }
            ArchiveTimespans.Remove(SelectedTimespan);
            // When the last remaining entry is removed, the selection is cleared.
            if (alternative != null)
            {
                SelectedTimespan = alternative;
            }
            else
            {
                SelectedTimespan = null;
            }
        }

        /// <summary>
        /// Checks if archive timespans can be removed
        /// </summary>
        public bool CanRemoveArchiveTimespan()
        {
            return SelectedTimespan != null;
        }

        /// <summary>
        /// Gets if the SettingsItem is editable.
        /// </summary>
        public override bool IsEditable => HasLock;

        public override bool HasChanged
        {
            get
            {
                if (m_lastNumVersionFields != NumVersionFields || m_lastDefaultVersionIncrease != SelectedVersionIncrement.ToString() || m_lastTimespans.Length != ArchiveTimespans.Count())
                {
                    return true;
                }

                foreach (var timespan in ArchiveTimespans)
                {
                    // Each current entry must match some snapshot entry on all four fields;
                    // duplicates are not counted, so two equal entries still match one stored
                    // entry.
                    if (m_lastTimespans?.Any(a => string.Equals(a.Name, timespan.Name) &&
                            a.Years == timespan.Years &&
                            a.Months == timespan.Months &&
                            a.Days == timespan.Days) != true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        public override void PerformSave(bool allowException)
        {
            // All-zero periods are rejected before any server call, and the edits stay in place.
            if (ArchiveTimespans?.Any(a => a.Years == 0 && a.Months == 0 && a.Days == 0) == true)
            {
                ShowError(_("Archive timespans must define a period"));
                return;
            }

            try
            {
                m_connection.ModifyDmsParameters(new DmsParameters()
                {
                    DisplayedVersionFields = NumVersionFields,
                    DefaultVersionIncrement = this.SelectedVersionIncrement,
                    Timespans = ArchiveTimespans.ToArray()
                });
                // Snapshot updated only after the server accepted the parameters.
                this.SaveDisplayedValues();
            }
            catch (Exception e)
            {
                if (allowException)
                {
                    throw;
                }
                ShowSaveError(e.Message);
            }
        }

        public override void PerformAquireLock()
        {
            if (!HasLock)
            {
                try
                {
                    //do we need to release/discard any other locks and changes?
                    if (m_Lock != null)
                    {
                        this.PerformReleaseLock();
                    }

                    //try to gain new lock for the property provider
                    m_Lock = m_connection.AcquireNamedLock(LockId);
                    base.PerformAquireLock();
                }
                catch (Exception e)
                {
                    this.PerformReleaseLock();
                    var dmsEx = e as DMSException;
                    if (dmsEx != null && dmsEx.Type == RequestResultType.NamedLockExists)
                    {
                        this.ShowError(_("DMS parameter access is currently locked by '{0}'", dmsEx.SubMessage));
                    }
                    else
                    {
                        this.ShowError(_("DMS parameter could not be locked: {0}", e.Message));
                    }
                }
            }
            else
            {
                // While disconnected, a second invoke neither prompts nor releases the lock.
                if (!m_connection.Connected || !Model.AskForSave(this))
                {
                    return;
                }

                if (this.HasChanged)
                {
                    this.PerformRollback();
                }
                this.PerformReleaseLock();
            }
            // Refreshes IsEditable and the dependent bindings after the lock state changes.
            RaisePropertiesChanged();
        }

        /// <summary>
        /// Releases the lock and removes it from the lock queue.
        /// </summary>
        /// <returns>True - if the lock has been or is currently released, otherwise false.</returns>
        public override bool PerformReleaseLock()
        {
            try
            {
                if (m_Lock != null)
                {
                    m_Lock.Release(false);
                    m_Lock = null;
                }
                return base.PerformReleaseLock();
            }
            catch (Exception e)
            {
                this.ShowError(_("DMS parameter could not be unlocked: {0}", e.Message));
                return false;
            }
            finally
            {
                // Raised on every path, including a failed release, so bindings follow the lock
                // state.
                RaisePropertiesChanged();
            }
        }

        #region IMainWindow Members
        public override void PerformRollback()
        {
            base.PerformRollback();
            LoadConfigValues();
        }
        #endregion

        private void LoadConfigValues(object sender, EventArgs args)
        {
            // Config change events may come from another thread; the reload is queued on the
            // control's dispatcher. Before the control exists, the event is ignored.
            m_editControl?.Dispatcher?.InvokeAsync(() => LoadConfigValues());
        }
        /// <summary>
        /// Loads the current config from the connected server
        /// </summary>
        private void LoadConfigValues()
        {
            if (m_connection?.Configuration == null)
            {
                return;
            }
            NumVersionFields = m_connection.Configuration.DisplayedVersionFields;

            // Fallback used when the server value cannot be parsed: minor step of 1.
            CKVersion incrementValues = new CKVersion(0, 1, 0, 0);
            try
            {
                incrementValues = new CKVersion(m_connection.Configuration.DefaultVersionIncrement);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Failed to parse new version increment value: " + m_connection.Configuration.DefaultVersionIncrement, ex);
            }
            SelectedVersionIncrement = incrementValues;

            // Cleared before the list so the selection never refers to a removed entry.
            SelectedTimespan = null;
            ArchiveTimespans.Clear();
            if (m_connection.Configuration.ArchiveTimespans?.Any() == true)
            {
                foreach (var newItem in m_connection.Configuration.ArchiveTimespans)
                {
                    // Copies are made so grid edits do not change the connection's configuration
                    // until saved.
                    ArchiveTimespans.Add(new ArchiveTimespan()
                    {
                        Name = newItem.Name,
                        Years = newItem.Years,
                        Months = newItem.Months,
                        Days = newItem.Days,
                    });
                }
            }

            // Snapshot the loaded values so HasChanged is false right after loading.
            SaveDisplayedValues();
            RaisePropertiesChanged();
        }

        private void SaveDisplayedValues()
        {
            m_lastNumVersionFields = NumVersionFields;
            m_lastDefaultVersionIncrease = SelectedVersionIncrement.ToString();
            // Deep copies, because the grid edits the ArchiveTimespans objects in place.
            m_lastTimespans = ArchiveTimespans.Select(a => new ArchiveTimespan()
            {
                Name = a.Name,
                Years = a.Years,
                Months = a.Months,
                Days = a.Days,
            }).ToArray();
        }
    }
}
