/*
 * Backs a permission editor that lists credential objects as rule entries. Each entry holds
 * allowed and denied permission names plus inherited ones. SetCredRules fills a master list with
 * cloned rules, shows a subset in Entities, and stores a text snapshot so HasChanges can compare
 * against it later; GetCredRules returns clones. Selecting an entry pushes it into every rule
 * line, and changing IsEditable or InheritRules keeps those lines in step. The picker dialog
 * reuses master-list entries for objects it has seen before, so inherited sets survive being
 * hidden and shown again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using DevExpress.Mvvm;
using System.Text;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class CredEditModel : ViewModelBase
	{
		/// <summary>
		/// Supplies the ERP connection used when cloning rules, and the default picker model.
		/// </summary>
		private ConnectionAddon m_addon;
		/// <summary>
		/// Snapshot taken at the end of a load; an empty load sets it to empty, which matches
		/// GetState of an empty Entities.
		/// </summary>
		private string m_initialState = string.Empty;
		/// <summary>
		/// Master list of every loaded or created rule, including ones hidden from Entities because
		/// they have no own permissions; InheritRules and the add command search it to show them
		/// again.
		/// </summary>
		private List<ERPCredRule> m_allEntities;

		/// <summary>
		/// withManagementRules decides whether a management rule and a regular rule for the same
		/// object are kept as separate entries.
		/// </summary>
		public CredEditModel(ConnectionAddon addon, IEnumerable<CredPermissionInfo> info, bool withManagementRules = false)
		{
			// RuleLines is still null here, so the setter's loop over lines is skipped.
			IsEditable = true;

			m_addon = addon;
			RuleLines = info.Select(a => new CredRuleLine() { Info = a }).ToArray();
			m_withManagementRules = withManagementRules;

			m_allEntities = new List<ERPCredRule>();
			Entities = new ObservableCollection<ERPCredRule>();
			AddEntityCommand = new DelegateCommand(PerformAddEntity, CanPerformAddEntity);
			RemoveEntityCommand = new DelegateCommand(PerformRemoveEntity, CanPerformRemoveEntity);
		}

		public DelegateCommand AddEntityCommand { get; private set; }

		public DelegateCommand RemoveEntityCommand { get; private set;}

		private ISMEHelperService HelperService { get { return GetService<ISMEHelperService>(); } }

		public void Detach() {
			ServiceContainer?.Clear();
		}

		public bool HasChanges
		{
			// Any difference in membership, permission sets, Disabled or InheritRules counts as a
			// change, while editing back to the loaded content counts as none.
			get { return m_initialState != GetState(); }
		}

		private void PerformAddEntity()
		{
			// The picker model comes from CreateEntityPickerModel when set, otherwise from
			// EntityPickerModelEx over the addon.
			EntityPickerModel site = null;
			if (CreateEntityPickerModel != null)
			{
				site = CreateEntityPickerModel();
			}
			else
			{
				site = new EntityPickerModelEx(m_addon);
			}
			var win = new EntityPickerWindow();
			win.DataContext = site;
			win.Owner = HelperService?.CurrentWindow;
			bool? dialogResult;
			// Uses the helper service's host dialog when a service is registered, else a plain
			// modal ShowDialog.
			if (HelperService != null)
			{
				dialogResult = HelperService.HostDialog(win);
			}
			else
			{
				dialogResult = win.ShowDialog();
			}
			if (dialogResult == true)
			{
				// In management-rule mode only non-management entries match, so a regular entry
				// can sit beside a management rule for the same object.
				var current = Entities.FirstOrDefault(a => a.Object.Id == site.SelectedObject.Id && (!m_withManagementRules || !a.ManagementRule));
				if (current == null)
				{
					current = m_allEntities.FirstOrDefault(a => a.Object.Id == site.SelectedObject.Id && (!m_withManagementRules || !a.ManagementRule));
					if (current == null)
					{
						current = new ERPCredRule();
						// If the picked object is not a CredentialObjectWrapperBase or yields
						// null, nothing is added and the selection is kept.
						current.Object = (site.SelectedObject as CredentialObjectWrapperBase)?.GetObject();
						if (current.Object == null)
						{
							return;
						}
						current.InheritedAllowed = new HashSet<string>();
						current.InheritedDenied = new HashSet<string>();
						m_allEntities.Add(current);
					}
					// Both reshown and new entries start with a fresh allowed set of defaults;
					// Denied is reset as well.
					current.Allowed = new HashSet<string>();
					if (this.RuleLines != null)
					{
						foreach (var line in this.RuleLines)
						{
							if (line.IsEditable)
							{
								// management rules do not allow deselect anymore
								// in case of management rules only one exists, default must be allow, in group management only specific rules removed!
								if (this.RuleLines.Length == 1 || line.Info.InitialAllow)
								{
									current.Allowed.Add(line.Info.Name);
								}
							}
						}
					}
					current.Denied = new HashSet<string>();
					Entities.Add(current);
				}
				SelectedEntity = current;
			}
		}

		private bool CanPerformAddEntity()
		{
			return IsEditable;
		}

		private void PerformRemoveEntity()
		{
			// Removing index 2 of 3 leaves Count 2, so index drops to 1 and the new last entry is
			// selected; removing the only entry gives -1 and no new selection. The entry stays in
			// the master list.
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

		private bool CanPerformRemoveEntity()
		{
			// Blocks removal of entries that carry inherited permissions while inheritance is on,
			// and of management rules while additional columns are shown.
			return SelectedEntity != null && IsEditable 
				&& (!InheritRules || (!SelectedEntity.InheritedAllowed.Any() && !SelectedEntity.InheritedDenied.Any())) 
				&& (!ShowAdditionalColumns || !SelectedEntity.ManagementRule);
		}

		public bool IsEditable
		{
			get { return GetValue<bool>(nameof(IsEditable)); }
			set
			{
				SetValue<bool>(value, nameof(IsEditable));
				if (this.RuleLines != null)
				{
					foreach (var line in this.RuleLines)
					{
						line.IsEditable = value;
					}
				}
			}
		}

		public ERPCredRule SelectedEntity
		{
			get { return GetValue<ERPCredRule>(nameof(SelectedEntity)); }
			set
			{
				SetValue<ERPCredRule>(value, nameof(SelectedEntity));
				if (this.RuleLines != null)
				{
					foreach (var line in this.RuleLines)
					{
						// With additional columns shown, a null selection makes lines read-only,
						// because null?.ManagementRule == false evaluates to false.
						line.IsEditable = this.IsEditable && (!ShowAdditionalColumns || value?.ManagementRule == false);
						line.WithInheritance = this.InheritRules;
						line.Rule = value;
					}
				}
			}
		}

		public bool WithInheritance
		{
			get { return GetValue<bool>(nameof(WithInheritance)); }
			set { SetValue<bool>(value, nameof(WithInheritance)); }
		}

		public bool VirtualGroups
		{
			get { return GetValue<bool>(nameof(VirtualGroups)); }
			set { SetValue<bool>(value, nameof(VirtualGroups)); }
		}

		public Func<EntityPickerModel> CreateEntityPickerModel
		{
			get { return GetValue<Func<EntityPickerModel>>(nameof(CreateEntityPickerModel)); }
			set { SetValue<Func<EntityPickerModel>>(value, nameof(CreateEntityPickerModel)); }
		}

		public bool InheritRules
		{
			get { return GetValue<bool>(nameof(InheritRules)); }
			set
			{
				// SetValue returns true only on a real change, so the steps below run only when
				// the value flips and WithInheritance is on.
				if (SetValue<bool>(value, nameof(InheritRules)) && WithInheritance)
				{
					if (value)
					{
						// Turning inheritance on strips inherited names from the own sets, so a
						// name both inherited and own is kept only as inherited. Master entries
						// with inherited permissions are shown again.
						foreach (var entry in m_allEntities)
						{
							foreach (var inherited in entry.InheritedAllowed)
							{
								entry.Allowed.Remove(inherited);
							}
							foreach (var inherited in entry.InheritedDenied)
							{
								entry.Denied.Remove(inherited);
							}
							if (entry.InheritedAllowed.Any() || entry.InheritedDenied.Any())
							{
								if (!Entities.Contains(entry))
								{
									Entities.Add(entry);
								}
							}
						}
					}
					else
					{
						// Cancel restores true through SetValue and skips the setter body, Yes
						// copies inherited permissions into own ones, and No drops them.
						var result = HelperService.ShowMessage(tr._("Wollen Sie die geerbten Rechte in eigene Rechte umwandeln?"), tr._("Rechte ändern"), MessageButton.YesNoCancel, MessageIcon.Question);
						if (result == MessageResult.Cancel)
						{
							SetValue<bool>(true, nameof(InheritRules));
							return;
						}
						else if (result == MessageResult.Yes)
						{
							var entries = this.Entities.ToArray();
							foreach (var line in entries)
							{
								var actual = line;
								// regular rule may converted into management rule, other way around it makes no difference
								if (m_withManagementRules && line.ManagementRule)
								{
									if (line.InheritedAllowed.Any() || line.InheritedDenied.Any())
									{
										actual = this.Entities.FirstOrDefault(a => !a.ManagementRule && a.Object.Id == line.Object.Id);
										if (actual == null)
										{
											actual = new ERPCredRule();
											actual.Object = line.Object.Clone(m_addon.ERPConnection);
											actual.InheritedAllowed = new HashSet<string>();
											actual.InheritedDenied = new HashSet<string>();
											actual.Allowed = new HashSet<string>();
											actual.Denied = new HashSet<string>();
											m_allEntities.Add(actual);
											this.Entities.Add(actual);
										}
									}
								}
								foreach (var item in line.InheritedAllowed)
								{
									actual.Allowed.Add(item);
								}
								foreach (var item in line.InheritedDenied)
								{
									actual.Denied.Add(item);
								}
							}
						}
						// now remove all rules without permissions
						foreach (var entry in m_allEntities)
						{
							if (!entry.Allowed.Any() && !entry.Denied.Any() && this.Entities.Contains(entry))
							{
								this.Entities.Remove(entry);
							}
						}
					}
					foreach (var line in this.RuleLines)
					{
						line.WithInheritance = this.InheritRules;
					}
					// Keeps a selection if any entry exists, so the rule lines have a rule to
					// show.
					if (SelectedEntity == null)
					{
						SelectedEntity = Entities.FirstOrDefault();
					}
				}
			}
		}

		public ObservableCollection<ERPCredRule> Entities
		{
			get { return GetValue<ObservableCollection<ERPCredRule>>(nameof(Entities)); }
			private set { SetValue<ObservableCollection<ERPCredRule>>(value, nameof(Entities)); }
		}

		public CredRuleLine[] RuleLines { get; set; }

		public void SetCredRules(IEnumerable<ERPCredRule> rules, bool inheritRules = false)
		{
			// The selected object's Id is kept so the selection can be restored after reloading.
			var selected = SelectedEntity?.Object.Id;
			// The full InheritRules setter runs here, so turning inheritance off on an empty load
			// can still show the prompt.
			if (rules == null || rules.Count() == 0)
			{
				m_allEntities = new List<ERPCredRule>();
				SelectedEntity = null;
				Entities.Clear();
				InheritRules = inheritRules;
				m_initialState = string.Empty;
				return;
			}
			m_allEntities = new List<ERPCredRule>();
			// Sorts by descending object type value, then by name, which sets the display order.
			foreach (var rule in rules.OrderByDescending(a => (int)a.Object.Type).ThenBy(a => a.Object.Name))
			{
				// regular rule
				if (!rule.ManagementRule || !m_withManagementRules)
				{
					m_allEntities.Add(rule.Clone(m_addon.ERPConnection));
				}
				else
				{
					// convert into management rule
					if (rule.Allowed.Any() || rule.Denied.Any())
					{
						var managementRule = rule.Clone(m_addon.ERPConnection);
						managementRule.InheritedAllowed.Clear();
						managementRule.InheritedDenied.Clear();
						m_allEntities.Add(managementRule);
					}
					// generate an additional inherited rule
					if (rule.InheritedAllowed.Any() || rule.InheritedDenied.Any())
					{
						var managementRule = rule.Clone(m_addon.ERPConnection);
						// The inherited-only copy is always enabled, whatever the source's
						// Disabled flag.
						managementRule.Disabled = false;
						managementRule.Allowed.Clear();
						managementRule.Denied.Clear();
						m_allEntities.Add(managementRule);
					}
				}
			}
			// Without inheritance, entries lacking own permissions are hidden but kept in the
			// master list.
			Entities = new ObservableCollection<ERPCredRule>(m_allEntities.Where(a => inheritRules || a.Allowed.Any() || a.Denied.Any()));
			// Sets the value directly, bypassing the setter, so loading never prompts or strips
			// inherited rights.
			SetValue<bool>(inheritRules, nameof(InheritRules));
			if (!String.IsNullOrEmpty(selected))
			{
				SelectedEntity = Entities.FirstOrDefault(a => a.Object.Id == selected);
			}
			if (SelectedEntity == null)
			{
				SelectedEntity = Entities.FirstOrDefault();
			}
			// The snapshot is taken after the selection is restored, matching what the user sees
			// first.
			m_initialState = GetState();
		}

		public void WarnIfUnusedCredObject()
		{
			// An entry counts as empty without own permissions; with inheritance on it must also
			// lack inherited ones.
			var empty = Entities.Where(e => (!InheritRules && e.Allowed.Count == 0 && e.Denied.Count == 0)
					|| (InheritRules && e.Allowed.Count == 0 && e.Denied.Count == 0 && e.InheritedAllowed.Count == 0 && e.InheritedDenied.Count == 0)).ToArray();
			// A single empty entry gets a message naming its type; several are reported together
			// in one list.
			if (empty.Length == 1)
			{
				var first = empty.First();
				if (first.Object.Type == CredObjectType.Group)
				{
					HelperService.Show(tr._("Die Gruppe <{0}> wurde nicht berücksichtigt, weil keine Rechte zugewiesen sind.", first.Object.GetName()),
						tr._("Rechteeditor"), MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else if (first.Object.Type == CredObjectType.User)
				{
					HelperService.Show(tr._("Der Benutzer <{0}> wurde nicht berücksichtigt, weil keine Rechte zugewiesen sind.", first.Object.GetName()),
						tr._("Rechteeditor"), MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else if (first.Object.Type == CredObjectType.VirtualGroup)
				{
					HelperService.Show(tr._("Die virtuelle Gruppe <{0}> wurde nicht berücksichtigt, weil keine Rechte zugewiesen sind.", first.Object.GetName()),
						tr._("Rechteeditor"), MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			else if (empty.Length > 1)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(tr._("Die folgenden Objekte wurden nicht berücksichtigt, weil keine Rechte zugewiesen sind:"));
				foreach (var entry in empty.OrderBy(a => a.Object.Name))
				{
					sb.AppendLine("- " + entry.Object.GetName() + " (Gruppe)");
				}
				sb.AppendLine(tr._("Das Zuweisen des gewünschten Rechteprofils ist dann nicht notwendig."));
				HelperService.Show(sb.ToString(),
					tr._("Rechteeditor"), MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Returns false when the user declines, so the caller can stop saving; Unknown-type
		/// entries leave Entities only.
		/// </summary>
		internal bool RemoveUnknownUsers()
		{
			var remove = Entities.Where(a => a.Object.Type == CredObjectType.Unknown).ToArray();
			if (remove.Length > 0)
			{
				var result = HelperService.Show(tr._("Soll die geänderte Rechtezuweisung wirklich ohne die nicht existenten Benutzern gespeichert werden?"),
					tr._("Rechteeditor"), MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (result != MessageBoxResult.Yes)
				{
					return false;
				}
				foreach (var entry in remove)
				{
					Entities.Remove(entry);
				}
			}
			return true;
		}

		public ERPCredRule[] GetCredRules()
		{
			// Returns clones, so later edits on either side do not affect the other.
			return Entities.Select(e => e.Clone(m_addon.ERPConnection)).ToArray();
		}

		private string GetState()
		{
			StringBuilder sb = new StringBuilder();
			// Ordering by Id makes the snapshot independent of display order. InheritRules is
			// written per entry, so toggling it changes the state only when entries exist.
			foreach (var entry in Entities.OrderBy(a => a.Object.Id))
			{
				sb.AppendFormat("{0} ({1}), Allowed: '{2}', Denied: '{3}', Inherit: {4}, Disabled: {5}", (int)entry.Object.Type, entry.Object.Id,
					String.Join(",", entry.Allowed), String.Join(",", entry.Denied), InheritRules, entry.Disabled);
			}
			return sb.ToString();
		}

		public bool ShowAdditionalColumns
		{
			get { return GetValue<bool>(nameof(ShowAdditionalColumns)); }
			set { SetValue<bool>(value, nameof(ShowAdditionalColumns)); }
		}

		/// <summary>
		/// Set once in the constructor; read by the add command, the InheritRules setter and
		/// SetCredRules.
		/// </summary>
		private bool m_withManagementRules;

		/// <summary>
		/// DevExpress generates a command from this method and uses CanActiveChangeRule as its
		/// can-execute check by naming convention.
		/// </summary>
		[Command]
		public void ActiveChangeRule()
		{
			// Relies on CanActiveChangeRule having ensured a selection.
			SelectedEntity.Disabled = !SelectedEntity.Disabled;
		}

		public bool CanActiveChangeRule()
		{
			// Only management rules can be toggled, and not while they carry inherited permissions
			// under active inheritance.
			return IsEditable && SelectedEntity != null && SelectedEntity.ManagementRule && (!InheritRules || (!SelectedEntity.InheritedAllowed.Any() && !SelectedEntity.InheritedDenied.Any()));
		}
	}
}
