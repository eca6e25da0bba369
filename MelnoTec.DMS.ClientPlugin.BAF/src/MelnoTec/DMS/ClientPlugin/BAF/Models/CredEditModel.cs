/*
 * Edits a list of credential rules, each holding allowed and denied permission names for one
 * credential object. The permissions come from a fixed set of CredRuleLine rows, which always show
 * the selected rule. SetCredRules loads the rules into a master list, m_allEntities, and a visible
 * subset, Entities, and it records a state string; HasChanges compares that string with the
 * current state, and GetCredRules returns clones of the visible rules. The add and remove
 * commands, SelectedEntity and InheritRules keep the rows pointed at the selected rule and in step
 * with editability and inheritance.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF.Apps;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.BAF.Models
{
	class CredEditModel : ViewModelBase
	{
		ConnectionAddon m_addon;
		/// <summary>
		/// Holds every rule loaded or added, including rules hidden from Entities because they have
		/// no own rights, so that switching inheritance or picking the same object again can bring
		/// them back.
		/// </summary>
		private List<BAFCredRule> m_allEntities;


        public CredEditModel(ConnectionAddon addon, IEnumerable<CredPermissionInfo> info)
		{
            IsEditable = true;
            m_addon = addon;
            // IsEditable was set above while RuleLines was still null, so these rows start out not
            // editable and only take the model's value the next time SelectedEntity is set.
            RuleLines = info.Select(a => new CredRuleLine { Info = a }).ToArray();
            m_allEntities = new List<BAFCredRule>();
            Entities = new ObservableCollection<BAFCredRule>();

            AddEntityCommand = new DelegateCommand(PerformAddEntity, CanPerformAddEntity);
            RemoveEntityCommand = new DelegateCommand(PerformRemoveEntity, CanPerformRemoveEntity);
		}


        public DelegateCommand AddEntityCommand { get; private set; }
        public DelegateCommand RemoveEntityCommand { get; private set; }
        /// <summary>
        /// Resolved on each access; when it is null, PerformAddEntity shows the picker as a plain
        /// modal window.
        /// </summary>
        private ISMEHelperService HelperService { get { return GetService<ISMEHelperService>(); } }


        public void Detach()
        {
            ServiceContainer?.Clear();
        }

        /// <summary>
        /// Before any SetCredRules call the snapshot is empty, and an empty Entities also yields an
        /// empty state, so this reports no changes.
        /// </summary>
        public bool HasChanges { get { return m_initialState != GetState(); } }


		/// <summary>
		/// After the picker is confirmed, it looks up the object Id first among the visible rules,
		/// then among the hidden ones, and only then creates a new rule. A visible match is just
		/// selected with its rights unchanged, while a hidden or new rule gets fresh default rights
		/// and joins Entities.
		/// </summary>
		private void PerformAddEntity()
		{
			EntityPickerWindow dlg = new EntityPickerWindow();
			EntityPickerModel pickerModel;
			if (CreateEntityPickerModel != null)
			{
				pickerModel = CreateEntityPickerModel();
			}
			else
			{
				pickerModel = new CredObjectPickerModel(m_addon, Array.Empty<string>());
			}
			dlg.DataContext = pickerModel;

			dlg.Owner = HelperService?.CurrentWindow;

			bool? result = null;
			if (HelperService != null)
			{
				result = HelperService.HostDialog(dlg);
			}
			else
			{
				result = dlg.ShowDialog();
			}
			if (result == true)
			{
                BAFCredRule item = Entities.FirstOrDefault(a => a.Object.Id == pickerModel.SelectedObject.Id);
                if ( item == null)
                {
                    item = m_allEntities.FirstOrDefault(a => a.Object.Id == pickerModel.SelectedObject.Id);
                    if (item == null)
                    {
					    item = new BAFCredRule();
                        // Only a picked CredentialBase yields a credential; otherwise nothing is
                        // added and the selection stays as it was.
                        item.Object = (pickerModel.SelectedObject as CredentialBase)?.CreateCredential();
                        if (item.Object == null) return;
					    item.InheritedAllowed = new HashSet<string>();
					    item.InheritedDenied = new HashSet<string>();
					    m_allEntities.Add(item);
                    }

					// Sets the default rights: with exactly one permission row that permission is
					// allowed, otherwise only editable rows whose Info has InitialAllow. For
					// example, with rows Open and View where only View has InitialAllow, Allowed
					// becomes {View}.
					item.Allowed = new HashSet<string>();
					if (RuleLines != null)
					{
						foreach (CredRuleLine line in RuleLines)
						{
							if (line.IsEditable)
							{
								if (RuleLines.Length == 1 || line.Info.InitialAllow)
								{
									item.Allowed.Add(line.Info.Name);
								}
							}
						}
					}

					item.Denied = new HashSet<string>();
                    Entities.Add(item);
                }

				SelectedEntity = item;
            }
        }

		bool CanPerformAddEntity()
		{
            return IsEditable;
		}

		/// <summary>
		/// Keeps the selection at the same position, or one position earlier if the last item was
		/// removed: removing index 2 of 3 leaves a count of 2, so index 2 becomes 1. The rule stays
		/// in m_allEntities.
		/// </summary>
		void PerformRemoveEntity()
		{
            int index = Entities.IndexOf(SelectedEntity);
            Entities.Remove(SelectedEntity);
            if (index >= Entities.Count)
            {
                index--;
            }
            if (index >= 0)
            {
                SelectedEntity = Entities[index];
            }
		}

		/// <summary>
		/// While inheritance applies, a rule that carries inherited rights cannot be removed,
		/// because turning InheritRules on puts such rules back into Entities.
		/// </summary>
		bool CanPerformRemoveEntity()
		{
			return SelectedEntity != null && IsEditable
                && (!InheritRules
                    ||
						!SelectedEntity.InheritedAllowed.Any()
                            &&
						!SelectedEntity.InheritedDenied.Any()
					);
		}


        public bool IsEditable
		{
			get { return GetValue<bool>(); }
			set
            {
                SetValue<bool>(value);
                if (RuleLines != null)
                {
                    foreach (CredRuleLine ruleLine in RuleLines)
                    {
                        ruleLine.IsEditable = value;
                    }
                }
            }
		}
		/// <summary>
		/// Each row gets InheritRules as its WithInheritance flag, so inherited rights show in the
		/// rows only while inheritance is active.
		/// </summary>
		public BAFCredRule SelectedEntity
		{
			get { return GetValue<BAFCredRule>(); }
			set
            {
                SetValue<BAFCredRule>(value);
                if (RuleLines != null)
                {
                    foreach (CredRuleLine ruleLine in RuleLines)
                    {
                        ruleLine.IsEditable = IsEditable;
                        ruleLine.WithInheritance = InheritRules;
	                    ruleLine.Rule = value;
                    }
                }
            }
		}

        public bool WithInheritance
		{
			get { return GetValue<bool>(); }
			set { SetValue<bool>(value); }
		}
		public bool VirtualGroups
		{
			get { return GetValue<bool>(); }
			set { SetValue<bool>(value); }
		}

		public Func<EntityPickerModel> CreateEntityPickerModel
		{
			get { return GetValue<Func<EntityPickerModel>>(); }
			set { SetValue<Func<EntityPickerModel>>(value); }
		}



		/// <summary>
		/// SetValue returns true only when the value changes, and nothing else happens unless
		/// WithInheritance is set. Turning the flag on strips inherited names from each rule's own
		/// sets and shows every rule that has inherited rights. Turning it off asks the user:
		/// Cancel restores true, Yes copies inherited rights into the own sets of the visible
		/// rules, and either Yes or No then hides rules left without own rights.
		/// </summary>
		public bool InheritRules
		{
			get { return GetValue<bool>(); }
			set
			{
				if (SetValue<bool>(value) && WithInheritance)
				{
					if (value)
					{
                        foreach (BAFCredRule rule in m_allEntities)
                        {
							foreach (string allow in rule.InheritedAllowed)
                            {
								rule.Allowed.Remove(allow);
                            }
                            foreach (string deny in rule.InheritedDenied)
                            {
                                rule.Denied.Remove(deny);
                            }
                            if (rule.InheritedAllowed.Any() || rule.InheritedDenied.Any())
                            {
                                if (!Entities.Contains(rule))
                                {
                                    Entities.Add(rule);
                                }
                            }
                        }
					}
					else
					{
                        MessageResult result = HelperService.ShowMessage(tr._("Hierarchische Rechte werden nicht mehr berücksichtigt. Sollen alle von vererbten Objekten abgeleiteten Zugriffsrechte in diese Zeilen kopiert werden?"), tr._("Vererbung deaktivieren?"), MessageButton.YesNoCancel, MessageIcon.Question);

						if (result == MessageResult.Cancel)
						{
							// Writes the backing value directly so that the setter logic does not
							// run again; the early return also leaves the rows' inheritance flags
							// unchanged.
							SetValue<bool>(true);
							return;
						}
						else if (result == MessageResult.Yes)
						{
							foreach (BAFCredRule r in Entities.ToArray())
							{
								BAFCredRule rule = r;
								foreach (string x in r.InheritedAllowed)
                                {
                                    rule.Allowed.Add(x);
                                }

								foreach (string x in r.InheritedDenied)
                                {
                                    rule.Denied.Add(x);
                                }
							}
						}

                        foreach (BAFCredRule rule in m_allEntities)
                        {
					        // After No, rules that had only inherited rights end up here with
					        // empty sets and are hidden; after Yes they keep the copied rights and
					        // stay visible.
					        if (!rule.Allowed.Any() && !rule.Denied.Any() && Entities.Contains(rule))
					        {
						        Entities.Remove(rule);
					        }
                        }
                    }

					foreach (CredRuleLine ruleLine in RuleLines)
					{
						ruleLine.WithInheritance = InheritRules;
					}

					if (SelectedEntity == null)
					{
						SelectedEntity = Entities.FirstOrDefault();
					}
				}
			}
		}

		public ObservableCollection<BAFCredRule> Entities
		{
			get { return GetValue<ObservableCollection<BAFCredRule>>(); }
			private set { SetValue<ObservableCollection<BAFCredRule>>(value); }
		}


        public CredRuleLine[] RuleLines { get; set; }

		string m_initialState = string.Empty;
        /// <summary>
        /// Remembers the selected object's Id so that the same object can be selected again after
        /// the reload.
        /// </summary>
        public void SetCredRules(IEnumerable<BAFCredRule> rules, bool inheritRules = false)
		{
			string selectedEntityPK = SelectedEntity?.Object.Id;
            if (rules == null || rules.Count() == 0)
            {
                m_allEntities = new List<BAFCredRule>();
                SelectedEntity = null;
				Entities.Clear();
				// Goes through the property setter, so a change of value can run the inheritance
				// logic above, including its prompt.
				InheritRules = inheritRules;
				m_initialState = string.Empty;
				return;
			}

			m_allEntities = new List<BAFCredRule>();
			// Orders by the numeric Type value, highest first, then by name, and stores Clone()
			// results rather than the caller's instances.
			foreach (BAFCredRule rule in rules.OrderByDescending(a => (int)a.Object.Type).ThenBy(a => a.Object.Name))
			{
				m_allEntities.Add(rule.Clone());
			}
			// While inheriting, every rule is visible; otherwise only rules with at least one own
			// allow or deny.
			Entities = new ObservableCollection<BAFCredRule>(m_allEntities.Where(a => inheritRules || a.Allowed.Any() || a.Denied.Any()));
			// Sets the value without running the InheritRules setter, so no prompt appears and no
			// rules are rearranged; the rows pick up the flag through the SelectedEntity
			// assignments below.
			SetValue<bool>(inheritRules, nameof(InheritRules));

			if (!string.IsNullOrEmpty(selectedEntityPK))
			{
				SelectedEntity = Entities.FirstOrDefault(a => a.Object.Id == selectedEntityPK);
			}
			if (SelectedEntity == null)
			{
				SelectedEntity = Entities.FirstOrDefault();
			}
			// Taken after the selection is settled, so HasChanges starts out false.
			m_initialState = GetState();
		}



		/// <summary>
		/// A visible rule counts as unused when it has no own rights, and, while InheritRules is
		/// on, no inherited rights either. A single unused rule gets a message that depends on its
		/// type (User, UserGroup, DomainGroup, and none for other types), while several get one
		/// message listing them by name.
		/// </summary>
		public void WarnIfUnusedCredObject()
		{
			BAFCredRule[] unusedEntities = Entities.Where(e => !InheritRules ? (e.Allowed.Count == 0 && e.Denied.Count == 0) : (e.Allowed.Count == 0 && e.Denied.Count == 0 && e.InheritedAllowed.Count == 0 && e.InheritedDenied.Count == 0)).ToArray();
			if (unusedEntities.Length == 1)
			{
				BAFCredRule unusedEntity = unusedEntities.First();
				if (unusedEntity.Object.Type == CredObjectType.User)
				{
					HelperService.Show(tr._("Die Anmeldeinformation \"{0}\" besitzt weder Zugriff- noch Sperrrechte. Dieser Benutzer wird sich nicht anmelden können.", CredentialNameExtensions.GetDisplayName(unusedEntity.Object)), tr._("Vergeben Sie Rechte"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else if (unusedEntity.Object.Type == CredObjectType.UserGroup)
				{
					HelperService.Show(tr._("Die Gruppe \"{0}\" besitzt weder Zugriff- noch Sperrrechte. Alle Mitglieder dieser Gruppe können sich nicht anmelden.", CredentialNameExtensions.GetDisplayName(unusedEntity.Object)), tr._("Vergeben Sie Rechte"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				else if (unusedEntity.Object.Type == CredObjectType.DomainGroup)
				{
                    HelperService.Show(tr._("Die Domänengruppe \"{0}\" besitzt weder Zugriff- noch Sperrrechte. Alle Mitglieder dieser Gruppe können sich nicht anmelden.", CredentialNameExtensions.GetDisplayName(unusedEntity.Object)), tr._("Vergeben Sie Rechte"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			else if (unusedEntities.Length > 1)
			{
				StringBuilder s = new StringBuilder();
				s.AppendLine(tr._("Die folgenden Anmeldeinformationen besitzen weder Zugriff- noch Sperrrechte:"));
				foreach (BAFCredRule rule in unusedEntities.OrderBy(a => a.Object.Name))
				{
					s.AppendLine("    " + CredentialNameExtensions.GetDisplayName(rule.Object) + " ");
				}
				s.AppendLine(tr._("Durch diese Inkonsistenz werden sich Benutzer nicht anmelden können."));
				HelperService.Show(s.ToString(), tr._("Vergeben Sie Rechte"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}


        /// <summary>
        /// Returns false when the user declines, leaving Entities unchanged; otherwise it removes
        /// Unknown-type rules from Entities only and returns true, which it also does when there
        /// are none.
        /// </summary>
        internal bool RemoveUnknownUsers()
        {
            BAFCredRule[] unknownEntities = Entities.Where(e => e.Object.Type == CredObjectType.Unknown).ToArray();
            if (unknownEntities.Length != 0)
            {
                if (HelperService.Show(tr._("Einzelne Eintrage von im System nicht mehr vorhandenen Benutzer, Domänengruppen oder Benutzergruppen müssen entfernt werden, bevor die Speicherung möglich ist."), tr._("Vergeben Sie Rechte"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return false;
                }
                else
                {
                    foreach (BAFCredRule e in unknownEntities)
                    {
                        Entities.Remove(e);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Hidden rules in m_allEntities are not included.
        /// </summary>
        public BAFCredRule[] GetCredRules()
        {
            return Entities.Select(a => a.Clone()).ToArray();
        }


        /// <summary>
        /// Builds one segment per visible rule, ordered by Id, in the form
        /// type_id_allowed_denied_inheritRules. For example, type value 2, Id "7", allowed a and b,
        /// no denies and InheritRules false gives "2_7_a-b__False".
        /// </summary>
        string GetState()
        {
            StringBuilder s = new StringBuilder();
            foreach (BAFCredRule r in Entities.OrderBy(a => a.Object.Id))
            {
                s.AppendFormat("{0}_{1}_{2}_{3}_{4}", (int)r.Object.Type, r.Object.Id, string.Join("-", r.Allowed), string.Join("-", r.Denied), InheritRules);
            }
            return s.ToString();
        }
	}
}
