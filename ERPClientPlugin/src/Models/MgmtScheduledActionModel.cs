/*
 * Wraps one scheduled action definition as a bindable view model for an editing screen and keeps
 * the last definition passed to Update as a baseline in m_action. The constructor either loads an
 * existing definition through Update or fills in defaults and a unique display name for a new
 * entry. HasChanges compares the editable properties against that baseline, and Update uses the
 * same comparison to merge a fresh definition without overwriting local edits. ExecutionString
 * turns TimeUnit, Interval, ExecutionAt and ExecutionDays into a readable schedule summary.
 * GetAction turns the current values back into a definition marked New, Modified or NoChanges.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Linq;
using static MelnoTec.Common.tr;
using static MelnoTec.DMS.ClientPlugin.ERP.HiddenStringTables;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Repräsentiert eine geplante Aktion im System.
    /// </summary>
    class MgmtScheduledActionModel : ViewModelBase
    {
        /// <summary>
        /// Passing a null action creates a new, unsaved entry; in that case parent must not be
        /// null, because its ScheduledActions collection is searched for name clashes.
        /// </summary>
        public MgmtScheduledActionModel(EditMgmtAppModel parent, MgmtScheduledAction action)
        {
            Parent = parent;
            // The arrays start empty so that ExecutionString and the array comparisons in
            // HasChanges and Update never see null before a definition has been loaded.
            ExecutionDays = Array.Empty<int>();
            ExecutionAt = Array.Empty<TimeSpan>();

            if (action != null)
            {
                Update(action);
            }
            else
            {
                // Tries the base name first, then the numbered variant with 1, 2, 3 and so on
                // until no existing entry in the parent's collection has that display name; if the
                // base name and variant 1 are taken, the loop ends on variant 2.
                string displayName = _(2312);
                int i = 1;
                while (parent.ScheduledActions.Collection.Any(a => a.DisplayName == displayName))
                {
                    displayName = _(2128, i++);
                }
                DisplayName = displayName;

                // Defaults for a new entry: run every 10 minutes with the unified execution
                // strategy.
                TimeUnit = MgmtScheduledActionUnitType.Minutes;
                Interval = 10;
                ExecutionStrategy = MgmtScheduledActionExecutionStrategy.Unified;
            }
        }

        /// <summary>
        /// Gibt die übergeordnete Ansicht/Aktion zurück.
        /// </summary>
        public EditMgmtAppModel Parent { get; }


        /// <summary>
        /// Gibt die Id des geplanten Vorgangs zurück.
        /// </summary>
        public int? Id
        {
            // Stays null until Update has stored a baseline, so a new entry has no Id.
            get => m_action?.Id;
        }

        /// <summary>
        /// Ermittelt, ob es Änderungen in diesem Eintrag gibt und
        /// daher ein Speichern nötig ist.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // A new entry without a baseline always counts as changed, so GetAction will hand
                // it on for saving.
                if (m_action == null)
                    return true;

                if (m_action.DisplayName != DisplayName)
                    return true;

                if (m_action.Action != Action)
                    return true;

                // Name and the run status (LastExecution, ExecutedSuccessfully, LastMessage) are
                // not compared, so only user-editable fields can make an entry dirty.
                if (m_action.TimeUnit != TimeUnit
                    || m_action.Interval != Interval
                    || !Helper.EqualArray(m_action.ExecutionAt, ExecutionAt)
                    || !Helper.EqualArray(m_action.ExecutionDays, ExecutionDays)
                    || m_action.ExecutionStrategy != ExecutionStrategy)
                {
                    return true;
                }

                if (m_action.ExtendedConfiguration != ExtendedConfiguration)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Aktualisiert den aktuellen Eintrag anhand
        /// der angegebenen Aktionsdefinition.
        /// </summary>
        /// <param name="action">Botentliche neue Aktionsdefinition.</param>
        public void Update(MgmtScheduledAction action)
        {
            // Name is always taken from the incoming definition, with no check for local edits.
            Name = action.Name;//Sollte ohnehin die gleiche Id sein

            // Each editable field is overwritten only if the local value still equals the old
            // baseline, so a user's unsaved edit survives a refresh while untouched fields follow
            // the new data.
            if (m_action == null || m_action.DisplayName == DisplayName)
                DisplayName = action.DisplayName;
            if (m_action == null || m_action.Action == Action)
                Action = action.Action;
            // The schedule fields are merged as one group: if any one of them was edited locally,
            // none of them is replaced, which keeps unit, interval, times, days and strategy
            // consistent with each other.
            if (m_action == null || (m_action.TimeUnit == TimeUnit
                && m_action.Interval == Interval
                && Helper.EqualArray(m_action.ExecutionAt, ExecutionAt)
                && Helper.EqualArray(m_action.ExecutionDays, ExecutionDays)
                && m_action.ExecutionStrategy == ExecutionStrategy))
            {
                TimeUnit = action.TimeUnit;
                Interval = action.Interval;
                // Copies are stored so that later edits to the model do not change the incoming
                // definition, and null arrays become empty ones.
                ExecutionAt = action.ExecutionAt?.ToArray() ?? Array.Empty<TimeSpan>();
                ExecutionDays = action.ExecutionDays?.ToArray() ?? Array.Empty<int>();
                ExecutionStrategy = action.ExecutionStrategy;
            }

            if (m_action == null || m_action.ExtendedConfiguration == ExtendedConfiguration)
                ExtendedConfiguration = action.ExtendedConfiguration;

            // Run status is always replaced because it is not edited in this model.
            LastExecution = action.LastExecution;
            ExecutedSuccessfully = action.ExecutedSuccessfully;
            LastMessage = action.LastMessage;

            // The baseline must be replaced last; the checks above need the previous baseline to
            // tell whether a field was edited locally.
            m_action = action;
        }


        /// <summary>
        /// Ruft einen maschinellen, eindeutigen Namen des Scriptes inkl. Sprachsuffix ab oder legt diesen fest.
        /// </summary>
        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Ruft einen maschinellen, nicht eindeutigen Namen des Scriptes ab oder legt diesen fest.
        /// </summary>
        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Ruft einen maschinellen Namen der auszuführenden Aktion ab oder legt diesen fest.
        /// </summary>
        public string Action
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Ruft die Zeiteinheit des Intervalls der Ausführung der Aktionen ab oder legt diese fest.
        /// </summary>
        public MgmtScheduledActionUnitType TimeUnit
        {
            get { return GetValue<MgmtScheduledActionUnitType>(); }
            set
            {
                // SetValue returns true only when the stored value actually changed, and
                // ExecutionString is then announced as changed because it is computed from this
                // property.
                if (SetValue(value))
                    RaisePropertyChanged(nameof(ExecutionString));
            }
        }

        /// <summary>
        /// Gibt das Intervall der Ausführung der Aktionen ab oder legt dieses fest.
        /// </summary>
        public int Interval
        {
            get { return GetValue<int>(); }
            set
            {
                if (SetValue(value))
                    RaisePropertyChanged(nameof(ExecutionString));
            }
        }

        /// <summary>
        /// Ruft die Zeitpunkte der Ausführung der Aktionen ab oder legt diese fest.
        /// </summary>
        public TimeSpan[] ExecutionAt
        {
            get { return GetValue<TimeSpan[]>(); }
            set
            {
                // Arrays are compared by reference here, so the summary only refreshes when a new
                // array is assigned, not when elements of the existing one are modified.
                if (SetValue(value))
                    RaisePropertyChanged(nameof(ExecutionString));
            }
        }

        /// <summary>
        /// Ruft die Tage der Ausführung der Aktionen ab oder legt diese fest.
        /// </summary>
        public int[] ExecutionDays
        {
            get { return GetValue<int[]>(); }
            set
            {
                if (SetValue(value))
                    RaisePropertyChanged(nameof(ExecutionString));
            }
        }

        /// <summary>
        /// Ruft die Beschreibung der Ausführungszeiten ab.
        /// </summary>
        public string ExecutionString
        {
            get
            {
                // Each unit produces a different style of summary; Week, Month and Year add the
                // ExecutionAt times in hh:mm form, for example 6:30 becomes 06:30.
                switch (TimeUnit)
                {
                    case MgmtScheduledActionUnitType.Disabled:
                        return _(751);
                    case MgmtScheduledActionUnitType.Minutes:
                        // A one-minute interval gets its own text; any other value is formatted
                        // into the general interval text.
                        if (Interval == 1)
                            return _(2336);
                        return _(1808, Interval);
                    case MgmtScheduledActionUnitType.Hours:
                        return _(1807, string.Join(", ", ExecutionAt.Select(a => a.ToString("hh\\:mm"))));
                    case MgmtScheduledActionUnitType.Week:
                    {
                        var str = string.Empty;
                        // Days are numbered 1 to 7; a single day uses its own text, and a value
                        // outside that range leaves the text empty.
                        if (ExecutionDays.Length == 1)
                        {
                            switch (ExecutionDays.First())
                            {
                                case 1:
                                    str = _(1829);
                                    break;
                                case 2:
                                    str = _(1823);
                                    break;
                                case 3:
                                    str = _(1839);
                                    break;
                                case 4:
                                    str = _(1855);
                                    break;
                                case 5:
                                    str = _(1893);
                                    break;
                                case 6:
                                    str = _(1888);
                                    break;
                                case 7:
                                    str = _(1903);
                                    break;
                            }
                        }
                        else
                        {
                            // Days 1 to 5 all present and neither 6 nor 7 present gives the
                            // workday text; for example {5,4,3,2,1} matches, but {1,2,3,4,5,6}
                            // does not.
                            if (new[] {1, 2, 3, 4, 5}.All(d => ExecutionDays.Contains(d))
                                && new[] {6, 7}.All(d => !ExecutionDays.Contains(d)))
                            {
                                str = C_("Only workdays", "Nur Arbeitstage");
                            }
                            else
                            {
                                // Otherwise the days are sorted and joined, so {5,1,3} produces
                                // the texts for 1, 3 and 5 in that order.
                                str = string.Join(", ", ExecutionDays.OrderBy(a => a).Select(a =>
                                {
                                    switch (a)
                                    {
                                        case 1:
                                            return _(2038);
                                        case 2:
                                            return _(1817);
                                        case 3:
                                            return _(1838);
                                        case 4:
                                            return _(1854);
                                        case 5:
                                            return _(1892);
                                        case 6:
                                            return _(1887);
                                        case 7:
                                            return _(1902);
                                    }
                                    return string.Empty;
                                }));
                            }
                        }
                        // The day text and the list of times are joined with a colon.
                        return $"{str}: {_("at {0}", string.Join(", ", ExecutionAt.Select(a => a.ToString("hh\\:mm"))))}";
                    }

                    case MgmtScheduledActionUnitType.Month:
                    {
                        var str = string.Empty;
                        // Up to four days are listed individually as long as every value is above
                        // -3, which allows the special values -1 and -2; larger or other sets are
                        // summarised by their count.
                        if (ExecutionDays.Length < 5 && ExecutionDays.All(a => a > -3))
                        {
                            // The sort key maps -1 to 1001 and -2 to 1002, so the special values
                            // follow all ordinary days; for example {15,-1,1} is listed as 1.,
                            // 15., then the text for -1.
                            str = _(1804, string.Join(", ", ExecutionDays.OrderBy(a => a < 0 ? 1000 - a : a).Select(a =>
                            {
                                if (a == -1)
                                    return C_("year end", "Ende des letzten Jahres");
                                else if (a == -2)
                                    return C_("year beginning", "Ende des laufenden Jahres");
                                else
                                    return a + ".";
                            })));
                        }
                        else
                        {
                            // Five or more days, or any value of -3 or below, only shows the
                            // number of days.
                            str = _(1817, ExecutionDays.Length);
                        }
                        return $"{str}: {_("at {0}", string.Join(", ", ExecutionAt.Select(a => a.ToString("hh\\:mm"))))}";
                    }

                    case MgmtScheduledActionUnitType.Year:
                    {
                        var str = string.Empty;
                        // Up to four days of the year are listed as dates; five or more only show
                        // the count.
                        if (ExecutionDays.Length < 5)
                        {
                            str = _(2014, string.Join(", ", ExecutionDays.OrderBy(a => a < 0 ? 1000 - a : a).Select(a =>
                            {
                                // The value is a day of the year counted from 1 in 1970, which is
                                // not a leap year: 1 gives 1 January, 32 gives 1 February and 60
                                // gives 1 March; the month name follows the current culture.
                                var day = new DateTime(1970, 1, 1).AddDays(a - 1);
                                return day.ToString("dd. MMMM");
                            })));
                        }
                        else
                        {
                            str = _(1871, ExecutionDays.Length);
                        }
                        return $"{str}: {_("at {0}", string.Join(", ", ExecutionAt.Select(a => a.ToString("hh\\:mm"))))}";
                    }


                    // Any other unit has no summary and yields null.
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Ruft die Ausführungsstrategie der Aktionen ab oder legt diese fest.
        /// </summary>
        public MgmtScheduledActionExecutionStrategy ExecutionStrategy
        {
            get { return GetValue<MgmtScheduledActionExecutionStrategy>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Ruft die letzte Ausführung des Scripts
        /// oder null, falls niemals eine Ausführung geschah ab
        /// oder legt diese fest.
        /// </summary>
        public DateTime? LastExecution
        {
            get { return GetValue<DateTime?>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gibt an, ob die letzte Ausführung erfolgreich war  ab
        /// oder legt diesen fest.
        /// </summary>
        public bool ExecutedSuccessfully
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gibt die letzte Ausgabe des Scriptes ab
        /// oder legt diese fest.
        /// </summary>
        public string LastMessage
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Ruft eine Erweiterung für die erweiterte Konfiguration ab.
        /// </summary>
        public string ExtendedConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Ermittelt die Aktionsdefinition anhand der aktuellen Daten.
        /// </summary>
        /// <returns>Geänderte Aktionsdefinition.</returns>
        public MgmtScheduledAction GetAction()
        {
            MgmtScheduledAction action;
            // Without a baseline a fresh definition is created and marked as new.
            if (m_action == null)
            {
                action = new MgmtScheduledAction
                {
                    State = MgmtChangeState.New
                };
            }
            else
            {
                // An existing entry starts from a clone of the baseline, so fields this model does
                // not edit are carried over, and its state records whether HasChanges found an
                // edit.
                action = m_action.Clone(Parent.ElementCache.Addon.ERPConnection);
                action.State = HasChanges ? MgmtChangeState.Modified : MgmtChangeState.NoChanges;
            }

            action.DisplayName = DisplayName;
            action.Action = Action;
            action.TimeUnit = TimeUnit;
            action.Interval = Interval;
            // Arrays are copied so the returned definition does not share them with the model.
            action.ExecutionAt = ExecutionAt?.ToArray();
            action.ExecutionDays = ExecutionDays?.ToArray();
            action.ExecutionStrategy = ExecutionStrategy;
            action.ExtendedConfiguration = ExtendedConfiguration;
            return action;
        }

        /// <summary>
        /// Speichert die zu verwendende Aktionsdefinition.
        /// </summary>
        MgmtScheduledAction m_action;
    }
}
