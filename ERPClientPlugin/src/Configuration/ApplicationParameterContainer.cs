/*
 * Holds the tree of configuration parameters for one application and tracks whether any value
 * differs from its snapshot. Init clears the tree, builds groups and parameters from a JSON
 * template and fills them from a JSON configuration string. It then snapshots initial values and
 * subscribes to changes of each parameter and its value. Every change rescans all parameters to
 * recompute ValueChanged, and SaveCurrentState re-snapshots and clears the flag. GetTemplateString
 * and GetConfigString serialize the tree back to JSON.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Configuration;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
	public class ApplicationParameterContainer
	{
		private ApplicationConfigParameterGroup m_root;
		/// <summary>
		/// Written only through SetValueChanged; true while at least one parameter reports
		/// HasChanges.
		/// </summary>
		private bool m_valueChanged;

		internal ApplicationParameterContainer()
		{
			m_root = new ApplicationConfigParameterGroup(true)
			{
				DisplayName = tr._("Konfiguration")
			};
		}

		public bool ValueChanged => m_valueChanged;
		private void SetValueChanged(bool value)
		{
			m_valueChanged = value;
		}

		public ApplicationConfigParameterGroup RootGroup => m_root;

		internal string GetTemplateString(bool generateNames)
		{
			var config = new ERPConfigurationTemplate();
			m_root.AddToResult(config, this, generateNames);
			// A template without items yields an empty string rather than serialized JSON.
			if(config.Items.Count > 0)
				return JsonConvert.SerializeObject(config, Formatting.Indented);
			return string.Empty;
		}

		internal string GetConfigString()
		{
			var dict = new Dictionary<string, object>();
			m_root.AddToResult(dict);
			return JsonConvert.SerializeObject(dict, Formatting.Indented);
		}


		internal void Init(bool isEditable, string configurationTemplate, string configuration, bool removeEmptyGroups, IMailConfiguration[] mailProfiles = null)
		{
			m_root.SubItems.Clear();
			// The profiles are copied into an observable collection; null stays null.
			m_root.MailProfiles = mailProfiles != null ? new System.Collections.ObjectModel.ObservableCollection<IMailConfiguration>(mailProfiles) : null;
			ERPConfigurationTemplate config = ERPConfigurationTemplate.Parse(configurationTemplate);
			IDictionary<string, object> values = null;
			if (!string.IsNullOrEmpty(configuration)) {
				try
				{
					// Unparsable configuration JSON is swallowed, so values stays null, and null
					// is what GetValuesFromConfig then receives.
					values = JsonConvert.DeserializeObject<ExpandoObject>(configuration, new ExpandoObjectConverter());
				} catch { }
			}
			// Without a parsed template, no parameters are extracted or filled.
			if (config != null) {
				m_root.ExtractParameters(config);
				// Empty groups are removed before values are applied.
				if (removeEmptyGroups)
					m_root.RemoveEmptySubGroups();
				m_root.GetValuesFromConfig(values);
			}
			foreach (var param in m_root.EnumerateAllParameters()) {
				param.UpdateInitialValues();
				param.PropertyChanged += OnParameterPropertyChanged;
				// Both the parameter and its Value object raise PropertyChanged, and either one
				// triggers the full rescan.
				param.Value.PropertyChanged += OnParameterPropertyChanged;
			}
			m_root.SetGroupIsEditable(isEditable);
			// Cleared after loading, so the initial fill does not count as a change.
			SetValueChanged(false);
		}

		internal void Revert()
		{
			// ValueChanged is not reset here; it is recomputed only when a parameter raises
			// PropertyChanged.
			foreach (var param in m_root.EnumerateAllParameters())
				param.Revert();
		}

		internal void CheckData()
		{
			m_root.Check();
		}

		internal void RevertToDefault()
		{
			foreach (var param in m_root.EnumerateAllParameters())
				param.RevertToDefault();
		}

		internal void SaveCurrentState()
		{
			foreach (var param in m_root.EnumerateAllParameters())
				param.UpdateInitialValues();
			SetValueChanged(false);
		}

		internal void SetEditable(bool isEditable)
		{
			m_root.SetGroupIsEditable(isEditable);
		}

		private void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs a)
		{
			// Stops at the first parameter with changes, so each event costs at most one pass over
			// all parameters.
			foreach (var param in m_root.EnumerateAllParameters()) {
				if (param.HasChanges()) {
					SetValueChanged(true);
					return;
				}
			}
			SetValueChanged(false);
		}

		internal string GetNewInternalName(ApplicationConfigParameterGroup parentGroup, string displayName)
		{
			// Underscores are stripped from the converted display name, so the only separator
			// added is the one joining a non-root parent's name. For example, "host" under group
			// "mail" becomes "mail_host" before the final ConvertName call, which also receives
			// every existing name so the result does not duplicate one.
			var name = DBNameHelper.ConvertName(displayName);
			name = name.Replace("_", string.Empty);
			if(parentGroup != null && parentGroup != m_root)
				name = parentGroup.Name + "_" + name;
			name = DBNameHelper.ConvertName(name, m_root.GetExistingNames().ToArray());
			return name;
		}
    }
}
