/*
 * Backs the configuration tab of a PAC properties dialog, which edits the description, the archive
 * time spans, and the default version increment along with how many version fields it shows.
 * ReloadData copies values from m_pac.PACFile into bindable properties and records initial
 * snapshots. HasChanges compares against those snapshots, CheckData validates the spans into
 * ArchiveTimeSpansErrorText, and CommitData writes the values into m_pac.Configuration. The add
 * and remove commands edit ArchiveTimeSpans and SelectedArchiveTimeSpans, which the constructor
 * must create before ReloadData clears them.
 */
using TorroNix.PropertiesManagement.Models.ObjectModels;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.PAC;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    internal class PacConfigurationTabModel : PropertiesTabModelBase
    {
        private PacPropertiesObjectModel m_pac;
        private IParentWindow m_ParentWindow;
        /// <summary>
        /// Set by RemoveTimeSpan and cleared by ReloadData. A removed span is no longer in
        /// ArchiveTimeSpans, so no span's HasChanges can report the removal.
        /// </summary>
        private bool m_TimeSpanRemoved;
        /// <summary>
        /// These snapshots are taken in ReloadData right after each property is set, so HasChanges
        /// starts false after a reload.
        /// </summary>
        private string m_InitialDescription;
        private uint m_InitialVersionIncMajor;
        private uint m_InitialVersionIncMinor;
        private uint m_InitialVersionIncPatch;
        private uint m_InitialVersionIncBuild;
        private int m_InitialDisplayedVersionFields;

        public PacConfigurationTabModel(IParentWindow parentWindow, PacPropertiesObjectModel pacPOM)
        {
            m_ParentWindow = parentWindow;
            m_pac = pacPOM;

            Name = tr._("Konfiguration");

            // Both collections must exist before ReloadData, which clears them and then fills
            // them.
            SelectedArchiveTimeSpans = new ObservableCollection<ArchiveTimeSpan>();
            ArchiveTimeSpans = new ObservableCollection<ArchiveTimeSpan>();

            ReloadData();
        }

        #region public properties

        internal override bool HasChanges
        {
            get
            {
                if (Description != m_InitialDescription)
                    return true;
                // Edits inside a span report through that span's own HasChanges, while removals
                // show only through m_TimeSpanRemoved.
                if (ArchiveTimeSpans.Any(span => span.HasChanges) || m_TimeSpanRemoved)
                    return true;
                if (m_InitialVersionIncMajor != VersionIncMajor || m_InitialVersionIncMinor != VersionIncMinor ||
                    m_InitialVersionIncPatch != VersionIncPatch || m_InitialVersionIncBuild != VersionIncBuild ||
                    m_InitialDisplayedVersionFields != DisplayedVersionFields)
                    return true;
                return false;
            }
        }

        internal override bool CommitData()
        {
            // A read-only file writes nothing and still counts as a successful commit.
            if (IsReadOnly)
                return true;

            // When m_pac cannot save, the base commit runs without these values being copied.
            if (m_pac.CanSave)
            {
                m_pac.Configuration.Description = Description;

                m_pac.Configuration.DisplayedVersionFields = DisplayedVersionFields;
                // Versionsinkrement
                var vers = new CKVersion();
                vers.Major = VersionIncMajor;
                // Fields beyond the displayed count stay as a new CKVersion has them. For example,
                // with DisplayedVersionFields 2 only Major and Minor come from the tab, and Patch
                // and Build do not.
                if (m_pac.Configuration.DisplayedVersionFields > 1)
                    vers.Minor = VersionIncMinor;
                if (m_pac.Configuration.DisplayedVersionFields > 2)
                    vers.Patch = VersionIncPatch;
                if (m_pac.Configuration.DisplayedVersionFields > 3)
                    vers.Build = VersionIncBuild;
                // ToString(3) gives each of the four fields three digits, so a Build value set above
                // is stored as well.
                m_pac.Configuration.DefaultVersionIncrement = vers.ToString(3);

                // Stores the span objects held by the wrappers in list order, so removed spans
                // drop out and added ones are included.
                m_pac.Configuration.ArchiveTimespans = ArchiveTimeSpans.Select(span => span.TimeSpan).ToArray();
            }
            return base.CommitData();
        }

        internal override bool CheckData()
        {
            // Name dublette?
            if (ArchiveTimeSpans.Select(span => span.Name?.ToLowerInvariant()).Distinct().Count() != ArchiveTimeSpans.Count())
            {
                ArchiveTimeSpansErrorText = tr._("Archiv-Zeiträume dürfen nicht den gleichen Namen haben");
                return false;
            }

            // time-span suspekte daten
            foreach (var span in ArchiveTimeSpans)
            {
                // Rules per span are: a name, Years of 0 or more, Months 0 to 12, Days 0 to 365,
                // and not all three zero. For example, 0 years and 13 months fails the Months
                // rule.
                try
                {
                    // Name muss vorhanden sein!
                    if (string.IsNullOrEmpty(span.Name))
                    {
                        ArchiveTimeSpansErrorText = tr._("Bitte geben Sie einen Namen für den Archiv-Zeitraum ein!");
                        return false;
                    }
                    if (span.Years < 0)
                    {
                        ArchiveTimeSpansErrorText = tr._("Der Wert für Jahre muss 0 oder größer sein");
                        return false;
                    }
                    if (span.Months < 0 || span.Months > 12)
                    {
                        ArchiveTimeSpansErrorText = tr._("Der Wert für Monate muss zwischen 0 und 12 liegen");
                        return false;
                    }
                    if (span.Days < 0 || span.Days > 365)
                    {
                        ArchiveTimeSpansErrorText = tr._("Der Wert für Tage muss zwischen 0 und 365 liegen");
                        return false;
                    }
                    if (span.Years == 0 && span.Months == 0 && span.Days == 0)
                    {
                        ArchiveTimeSpansErrorText = tr._("Mindestens ein Wert muss größer als 0 sein!");
                        return false;
                    }
                }
                finally
                {
                    // markiere fehlerhafte timespans...
                    SelectedArchiveTimeSpans.Clear();
                    // The finally block runs on every pass, failing or not. A failing span
                    // therefore ends up as the only selected one, a fully valid list leaves the
                    // last span selected, and an empty list leaves the selection untouched.
                    SelectedArchiveTimeSpans.Add(span);
                }
            }

            ArchiveTimeSpansErrorText = string.Empty;

            return true;
        }

        internal override void ReloadData()
        {
            // Clearing the existing collections instead of replacing them keeps the same instances
            // bound to the view.
            SelectedArchiveTimeSpans.Clear();
            ArchiveTimeSpans.Clear();
            m_TimeSpanRemoved = false;

            // Read-only needs an existing file whose PACFile reports ReadOnly, so a new pac is
            // always editable here.
            IsReadOnly = !m_pac.IsNew && m_pac.PACFile != null && m_pac.PACFile.ReadOnly;
            Description = m_pac.PACFile.Description;
            m_InitialDescription = Description;

            if (m_pac.PACFile.ArchiveTimespans != null)
            {
                foreach (var timespan in m_pac.PACFile.ArchiveTimespans)
                {
                    // Each wrapper gets the result of Clone() on the stored span. The third
                    // argument is the wrapper's position in the list at that moment (0, 1, 2 and
                    // so on), while AddTimespan passes -1.
                    ArchiveTimeSpans.Add(new ArchiveTimeSpan(ArchiveTimeSpans, timespan.Clone(), ArchiveTimeSpans.Count));
                }
            }

            // Versionsinkrement
            var vers = new CKVersion(m_pac.PACFile.DefaultVersionIncrement);
            // The increment string is parsed by CKVersion, and each part is assigned before its
            // snapshot so that HasChanges begins false.
            VersionIncMajor = vers.Major;
            m_InitialVersionIncMajor = VersionIncMajor;
            VersionIncMinor = vers.Minor;
            m_InitialVersionIncMinor = VersionIncMinor;
            VersionIncPatch = vers.Patch;
            m_InitialVersionIncPatch = VersionIncPatch;
            VersionIncBuild = vers.Build;
            m_InitialVersionIncBuild = VersionIncBuild;

            // Assigning DisplayedVersionFields also updates ShowMinor, ShowPatch and ShowBuild
            // through its setter.
            DisplayedVersionFields = m_pac.PACFile.DisplayedVersionFields;
            m_InitialDisplayedVersionFields = DisplayedVersionFields;
            DisplayedVersionFieldsReadOnly = IsReadOnly || !m_pac.IsNew; // Existierende Pacs kann man nicht ändern, nur ansehen.

            // Validating at once shows any error already present in the stored spans and sets the
            // selection as CheckData does.
            CheckData();
        }
        #endregion

        #region public commands

        public bool IsNew => m_pac.IsNew;

        public string Description { get => GetValue<string>(); set => SetValue(value); }

        public ObservableCollection<ArchiveTimeSpan> ArchiveTimeSpans { get => GetValue<ObservableCollection<ArchiveTimeSpan>>(); set => SetValue(value); }

        public ObservableCollection<ArchiveTimeSpan> SelectedArchiveTimeSpans { get => GetValue<ObservableCollection<ArchiveTimeSpan>>(); set => SetValue(value); }

        public string ArchiveTimeSpansErrorText { get => GetValue<string>(); set => SetValue(value); }


        public uint VersionIncMajor { get => GetValue<uint>(); set => SetValue(value); }

        public uint VersionIncMinor { get => GetValue<uint>(); set => SetValue(value); }

        public uint VersionIncPatch { get => GetValue<uint>(); set => SetValue(value); }

        public uint VersionIncBuild { get => GetValue<uint>(); set => SetValue(value); }

        public int DisplayedVersionFields
        {
            get => (GetValue<int>());
            set
            {
                // SetValue returns true only when the value changed, so the Show flags follow each
                // real change. For example, 3 shows Minor and Patch and hides Build.
                if (SetValue(value))
                {
                    ShowMinor = value > 1;
                    ShowPatch = value > 2;
                    ShowBuild = value > 3;
                }
            }
        }

        public bool DisplayedVersionFieldsReadOnly { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowMinor { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowPatch { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowBuild { get => GetValue<bool>(); set => SetValue(value); }

        [Command()]
        public void AddTimespan()
        {
            // A new span defaults to one year with a free name, so it passes CheckData unchanged.
            var timespan = new PacArchiveTimespan();
            timespan.Name = tr._("Neuer Zeitraum");
            timespan.Years = 1;
            timespan.Months = 0;
            timespan.Days = 0;
            var counter = 0;
            // Locks on the collection object itself, so the name search and the add happen inside
            // the same lock.
            lock (ArchiveTimeSpans)
            {
                var items = ArchiveTimeSpans.Select(span => span.TimeSpan).ToArray();
                // Tries the plain name first, then appends 1, 2 and so on until no existing span
                // matches, ignoring case under the current culture. With "Neuer Zeitraum" and
                // "Neuer Zeitraum 1" present, the new span gets "Neuer Zeitraum 2".
                while (items.Any(item => timespan.Name.Equals(item.Name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    counter++;
                    timespan.Name = tr._("Neuer Zeitraum {0}", counter);
                }

                var ts = new ArchiveTimeSpan(ArchiveTimeSpans, timespan, -1);
                ArchiveTimeSpans.Add(ts);
                // The new span becomes the only selection.
                SelectedArchiveTimeSpans.Clear();
                SelectedArchiveTimeSpans.Add(ts);
            }
        }

        public bool CanAddTimespan()
        {
            return !IsReadOnly;
        }

        [Command()]
        public void RemoveTimeSpan()
        {
            var idx = 0;
            // The selection is copied first, because it is cleared before the loop removes each
            // copied span from ArchiveTimeSpans.
            var items = SelectedArchiveTimeSpans.ToArray();
            SelectedArchiveTimeSpans.Clear();
            foreach (var t in items)
            {
                // idx ends as the position that the last removed span had.
                idx = ArchiveTimeSpans.IndexOf(t);
                ArchiveTimeSpans.Remove(t);
                // The flag keeps HasChanges true even when the remaining spans are unchanged.
                m_TimeSpanRemoved = true;
            }
            try
            {
                if (SelectedArchiveTimeSpans.Count > 0)
                {
                    if (idx >= SelectedArchiveTimeSpans.Count)
                        idx = SelectedArchiveTimeSpans.Count - 1;
                    SelectedArchiveTimeSpans.Add(SelectedArchiveTimeSpans[idx]);
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        public bool CanRemoveTimeSpan()
        {
            // Removal needs a writable file and at least one selected span.
            return !IsReadOnly && SelectedArchiveTimeSpans.Count > 0;
        }
        #endregion
    }
}
