using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.Base.Credentials;

namespace TorroNix.Config
{
    /// <summary>
    /// The rights editor: for each credential provider (the server, plug-ins, or the entries of the properties dialog)
    /// its users/groups with a rule, each right allowed, denied or not set (inherited rights shown beside). Rules are
    /// added for the provider's objects and removed; the edited rules go back per provider through GetCredentials.
    /// </summary>
    internal class CredEditModel : ViewModelBase
    {
        public CredEditModel(bool forItems)
        {
            ForItems = forItems;
            Providers = new ObservableCollection<CredEditProvider>();
        }

        /// <summary>Rules of DMS entries (inheritance matters) rather than of the server.</summary>
        public bool ForItems { get; }

        public string Title { get => GetValue<string>(); set => SetValue(value); }

        public bool WithInheritance { get => GetValue<bool>(); set => SetValue(value); }

        public bool IsEditable
        {
            get => GetValue<bool>();
            // Passed on to every provider, which passes it on to its rows.
            set => SetValue(value, () => { foreach (var p in Providers) p.IsEditable = value; });
        }

        public ObservableCollection<CredEditProvider> Providers { get; }

        public bool HasChanges => Providers.Any(a => a.HasChanges);

        public IHelperService HelperService => GetService<IHelperService>();

        public void Clear() => Providers.Clear();

        /// <summary>
        /// A provider added later takes the current editability.
        /// </summary>
        public void Add(ICredentialProvider provider) => Providers.Add(new CredEditProvider(this, provider) { IsEditable = IsEditable });

        /// <summary>Reads each provider's rights, objects and rules.</summary>
        public void LoadEntities()
        {
            // A provider that fails to load is reported, and the others still load; it keeps what
            // was set before the failure.
            foreach (var p in Providers)
            {
                try
                {
                    p.Load();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(HelperService, tr._("Die Berechtigungen von \"{0}\" können nicht gelesen werden.\n{1}", p.Name, ex.Unwrap().Message));
                }
            }
            // Loading resets the saved counts, so HasChanges is raised again.
            RaisePropertyChanged(nameof(HasChanges));
        }

        /// <summary>The provider's rules as edited.</summary>
        public IEnumerable<ICredentialRule> GetCredentials(ICredentialProvider provider)
            => Providers.FirstOrDefault(a => a.Provider == provider)?.Rows.Select(a => a.ToRule()).ToArray() ?? new ICredentialRule[0];

        /// <summary>The rules as they are now count as saved.</summary>
        public void SaveState()
        {
            // Rows first, then the providers' row counts.
            foreach (var p in Providers)
                foreach (var r in p.Rows) r.SaveState();
            foreach (var p in Providers) p.SaveState();
            RaisePropertyChanged(nameof(HasChanges));
        }

        /// <summary>
        /// Rules of users the provider does not know (any more): the user is asked whether to drop them. False when the
        /// user cancels (nothing is saved then).
        /// </summary>
        public bool RemoveUnknownUsers()
        {
            // Only editable rows are checked. A row counts as unknown when no object of its
            // provider has its object's id.
            var unknown = Providers.SelectMany(p => p.Rows.Where(r => !r.IsReadOnly && !p.Objects.Any(o => o.Id == r.Object?.Id)).Select(r => new { p, r })).ToArray();
            if (unknown.Length == 0)
                return true;
            var answer = Message.QuestionCancel(HelperService, tr._("Es gibt Berechtigungen für unbekannte Benutzer oder Gruppen:\n{0}\n\nSollen diese entfernt werden?", string.Join("\n", unknown.Select(a => a.r.Name))));
            // No keeps the rules and still returns true; only Yes removes them.
            if (answer == MessageBoxResult.Cancel)
                return false;
            if (answer == MessageBoxResult.Yes)
                foreach (var a in unknown) a.p.Rows.Remove(a.r);
            return true;
        }

        /// <summary>Tells the user about rules that neither allow nor deny anything (they have no effect).</summary>
        public void WarnIfUnusedCredObject()
        {
            // Also true for a row when the provider has no rights at all.
            var unused = Providers.SelectMany(p => p.Rows).Where(r => !r.IsReadOnly && r.Rights.All(a => a.State == null)).Select(a => a.Name).ToArray();
            if (unused.Length > 0)
                Message.Warning(HelperService, tr._("Für folgende Benutzer oder Gruppen ist keine Berechtigung gesetzt, ihre Einträge sind ohne Wirkung:\n{0}", string.Join("\n", unused)));
        }

        internal void Changed() => RaisePropertyChanged(nameof(HasChanges));
    }

    /// <summary>The rules of one provider: its rights (the columns), its objects (to add) and the rows.</summary>
    internal class CredEditProvider : ViewModelBase
    {
        private readonly CredEditModel m_parent;
        /// <summary>
        /// Additions and removals are seen only through the count. Adding one row and removing
        /// another leaves the count equal, and only changed rights then show.
        /// </summary>
        private int m_savedCount;

        public CredEditProvider(CredEditModel parent, ICredentialProvider provider)
        {
            m_parent = parent;
            Provider = provider;
            Rows = new ObservableCollection<CredEditRow>();
            // Any addition or removal refreshes the model's HasChanges.
            Rows.CollectionChanged += (s, e) => m_parent.Changed();
            AddCommand = new DelegateCommand(Add, () => IsEditable && SelectedObject != null);
            // Read-only rows cannot be removed.
            RemoveCommand = new DelegateCommand(() => Rows.Remove(SelectedRow), () => IsEditable && SelectedRow != null && !SelectedRow.IsReadOnly);
        }

        public ICredentialProvider Provider { get; }

        public string Name { get => GetValue<string>(); private set => SetValue(value); }

        public ICredentialInfo[] Infos { get => GetValue<ICredentialInfo[]>(); private set => SetValue(value); }

        public ICredentialObject[] Objects { get => GetValue<ICredentialObject[]>(); private set => SetValue(value); } 

        public ObservableCollection<CredEditRow> Rows { get; }

        public bool UseInheritance { get => GetValue<bool>(); private set => SetValue(value); }

        public bool IsEditable
        {
            get => GetValue<bool>();
            set => SetValue(value, () => { foreach (var r in Rows) r.IsEditable = value; });
        }

        public ICredentialObject SelectedObject { get => GetValue<ICredentialObject>(); set => SetValue(value); }

        public CredEditRow SelectedRow { get => GetValue<CredEditRow>(); set => SetValue(value); }

        public ICommand AddCommand { get; }

        public ICommand RemoveCommand { get; }

        public bool HasChanges => Rows.Count != m_savedCount || Rows.Any(a => a.HasChanges);

        public void Load()
        {
            Name = Provider.GetName();
            UseInheritance = Provider.UseInheritance();
            Infos = Provider.GetCredentialInfos()?.ToArray() ?? new ICredentialInfo[0];
            // Sorted with the default comparer, so the objects must be comparable or OrderBy
            // throws.
            Objects = Provider.GetCredentialObjects()?.OrderBy(a => a).ToArray() ?? new ICredentialObject[0];
            Rows.Clear();
            foreach (var rule in Provider.GetCredentialRules() ?? new ICredentialRule[0])
                Rows.Add(new CredEditRow(m_parent, rule, Infos) { IsEditable = IsEditable });
            // The rules as loaded count as saved.
            m_savedCount = Rows.Count;
        }

        public void SaveState() => m_savedCount = Rows.Count;

        private void Add()
        {
            // An object that already has a row is only selected, so each object gets at most one
            // row.
            var existing = Rows.FirstOrDefault(a => a.Object?.Id == SelectedObject.Id);
            if (existing == null)
            {
                existing = new CredEditRow(m_parent, new CredentialRule { Object = SelectedObject }, Infos) { IsEditable = IsEditable };
                Rows.Add(existing);
            }
            SelectedRow = existing;
        }
    }

    /// <summary>The rule of one user or group: a right state per right.</summary>
    internal class CredEditRow : ViewModelBase
    {
        private readonly CredEditModel m_parent;
        private readonly ICredentialRule m_rule;
        private string m_saved;

        public CredEditRow(CredEditModel parent, ICredentialRule rule, IEnumerable<ICredentialInfo> infos)
        {
            m_parent = parent;
            m_rule = rule;
            // A right listed as both allowed and denied counts as allowed; listed in neither, it
            // is null (not set). The inherited state is built the same way.
            Rights = new ObservableCollection<CredEditRight>(infos.Select(i => new CredEditRight(this, i,
                rule.Allowed?.Contains(i.Name) == true ? true : rule.Denied?.Contains(i.Name) == true ? false : (bool?)null,
                rule.InheritedAllowed?.Contains(i.Name) == true ? true : rule.InheritedDenied?.Contains(i.Name) == true ? false : (bool?)null)));
            // Taken after Rights is built, so the loaded state is the baseline.
            m_saved = StateKey;
        }

        public ICredentialObject Object => m_rule.Object;

        public string Name => Object?.DisplayName ?? Object?.Name ?? string.Empty;

        public string Source => m_rule.SourceDisplayName ?? Object?.SourceDisplayName;

        public bool IsReadOnly => m_rule.IsReadOnly;

        /// <summary>
        /// A read-only row is never editable, whatever is set.
        /// </summary>
        public bool IsEditable { get => GetValue<bool>() && !IsReadOnly; set => SetValue(value); }

        public ObservableCollection<CredEditRight> Rights { get; }

        /// <summary>
        /// One token per right in column order, e.g. "True,-,False" for allowed, not set, denied.
        /// </summary>
        private string StateKey => string.Join(",", Rights.Select(a => a.State?.ToString() ?? "-"));

        public bool HasChanges => StateKey != m_saved;

        public void SaveState() => m_saved = StateKey;

        internal void Changed() => m_parent.Changed();

        public ICredentialRule ToRule()
        {
            var rule = new CredentialRule
            {
                Object = m_rule.Object,
                SourceName = m_rule.SourceName,
                SourceDisplayName = m_rule.SourceDisplayName,
                IsReadOnly = m_rule.IsReadOnly,
            };
            foreach (var r in Rights)
            {
                // Rights not set go into neither list.
                if (r.State == true) rule.Allowed.Add(r.Info.Name);
                else if (r.State == false) rule.Denied.Add(r.Info.Name);
            }
            // Inherited and hand-down rights are copied unchanged; only the row's own rights are
            // edited.
            foreach (var a in m_rule.InheritedAllowed ?? new string[0]) rule.InheritedAllowed.Add(a);
            foreach (var a in m_rule.InheritedDenied ?? new string[0]) rule.InheritedDenied.Add(a);
            foreach (var a in m_rule.HandDownAllowed ?? new string[0]) rule.HandDownAllowed.Add(a);
            foreach (var a in m_rule.HandDownDenied ?? new string[0]) rule.HandDownDenied.Add(a);
            return rule;
        }
    }

    /// <summary>One right of a rule: allowed (true), denied (false) or not set (null); what is inherited beside it.</summary>
    internal class CredEditRight : ViewModelBase
    {
        private readonly CredEditRow m_row;

        public CredEditRight(CredEditRow row, ICredentialInfo info, bool? state, bool? inherited)
        {
            m_row = row;
            Info = info;
            // Set without the change callback, so building a row reports no change.
            SetValue(state, nameof(State));
            Inherited = inherited;
        }

        public ICredentialInfo Info { get; }

        /// <summary>
        /// Every change refreshes the model's HasChanges through the row.
        /// </summary>
        public bool? State { get => GetValue<bool?>(); set => SetValue(value, m_row.Changed); }

        public bool? Inherited { get; }

        public string ToolTip => Info.ToolTip ?? Info.DisplayName;

        public string InheritedText => Inherited == true ? tr._("geerbt: erlaubt") : Inherited == false ? tr._("geerbt: verweigert") : null;
    }
}
