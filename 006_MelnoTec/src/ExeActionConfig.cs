using System;
using System.Collections.Generic;
using System.IO;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ExeActions;

internal sealed class ExeActionConfig
{
	private IConfig _cfg;

	public ExeActionConfig(string strUserPath)
	{
		if (string.IsNullOrEmpty(strUserPath))
		{
			SetConfig(new XmlConfig(30));
		}
		else
		{
			SetConfig(new XmlConfig(strUserPath, 30));
		}
	}

	public IConfig GetConfig()
	{
		return _cfg;
	}

	private void SetConfig(IConfig cfg)
	{
		_cfg = cfg;
	}

	/// <summary>
	/// configPathParts are the node's path segments and actualTreePath is the configured path. With
	/// subdirs off, the segment counts must be equal. With it on, the configured path may be a
	/// prefix of the node path: "A/B" matches node "A/B/C" but not "A".
	/// </summary>
	private bool PathMatches(string[] configPathParts, string actualTreePath, bool subdirs)
	{
		string[] array = actualTreePath.Split(new char[2] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
		if (!subdirs && array.Length != configPathParts.Length)
		{
			return false;
		}
		if (array.Length > configPathParts.Length)
		{
			return false;
		}
		for (int i = 0; i < array.Length; i++)
		{
			// Compares case-insensitively, so "Docs" and "docs" match.
			if (!configPathParts[i].Equals(array[i], StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the actions valid for the given tree node. A null node is treated as the root with
	/// no segments. An entry with no Path applies everywhere.
	/// </summary>
	public List<ExeAction> LoadActions(IDMSSystemItem onKnoten)
	{
		List<ExeAction> list = new List<ExeAction>();
		IConfig[] listSetting = GetConfig().GetListSetting("ExeActions", "Exe");
		string text = ((onKnoten != null) ? onKnoten.DisplayPath : null) ?? string.Empty;
		string[] array = text.Split(new char[2] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
		IConfig[] array2 = listSetting;
		foreach (IConfig config in array2)
		{
			string stringSetting = config.GetStringSetting("Path");
			if (!string.IsNullOrEmpty(stringSetting))
			{
				bool boolSetting = config.GetBoolSetting("Subdirs", true);
				if (!PathMatches(array, stringSetting, boolSetting))
				{
					continue;
				}
			}
			string stringSetting2 = config.GetStringSetting("Name");
			string stringSetting3 = config.GetStringSetting("ExePath");
			string stringSetting4 = config.GetStringSetting("Args");
			bool boolSetting2 = config.GetBoolSetting("AddToContextMenu", true);
			bool boolSetting3 = config.GetBoolSetting("IsDefault", false);
			string stringSetting5 = config.GetStringSetting("EntryType");
			// Entries without Name or ExePath are dropped without a message.
			if (!string.IsNullOrEmpty(stringSetting2) && !string.IsNullOrEmpty(stringSetting3))
			{
				list.Add(new ExeAction
				{
					Name = stringSetting2,
					Path = stringSetting3,
					CommandLineArguments = stringSetting4,
					AddToContextMenu = boolSetting2,
					IsDefault = boolSetting3,
					EntryType = ParseExeButtonEntryType(stringSetting5)
				});
			}
		}
		// When nothing matches, including a node that matches no entry, default settings are
		// written so the section gets documented.
		if (list.Count == 0)
		{
			CreateDefaultSettings();
		}
		return list;
	}

	private void CreateDefaultSettings()
	{
		GetConfig().GetSection("ExeActions").GetSection("Exe")
			.SetDefaultSettings(new List<ConfigDefaultSetting>
			{
				new ConfigDefaultSetting
				{
					Name = "Name",
					Comment = "Mit Name kann eine Exe-Datei ermittelt werden."
				},
				new ConfigDefaultSetting
				{
					Name = "ExePath",
					Comment = "Hier werden die Pfade angegeben, die mit Name gematch werden sollen."
				},
				new ConfigDefaultSetting
				{
					Name = "Args",
					Comment = "Exe-Datei, die mit Name und Pfad gematch wird. (Das Trennzeichen ist egal)"
				},
				new ConfigDefaultSetting
				{
					Name = "Path",
					Comment = "Befehlszeilenparamter für die Exe-Datei."
				},
				new ConfigDefaultSetting
				{
					Name = "Subdirs",
					Value = "1",
					Comment = "Pfad-Parameter zulässig?\r\n0: nur für den exakten Pfad\r\n1 (Standard): auch für Unterverzeichnisse"
				},
				new ConfigDefaultSetting
				{
					Name = "AddToContextMenu",
					Value = "1",
					Comment = "Zugeordneter Button platziert im Kontextmenü\r\n0: nein\r\n1 (Standard): ja"
				},
				new ConfigDefaultSetting
				{
					Name = "EntryType",
					Comment = "Menüeintrag/Button für Auswahlmenü\r\nLeer: AllBottons\r\nreadonly DocTabAll, DocTabMax, DocTabMed, DocTabMin, Accounting, AccountingAddConfiguration, AccountingEditConfiguration, AccountingDeleteConfiguration, AccountingCollectionConfiguration, AccountingArchiveConfiguration, AccountingReportConfiguration, OrderItem, DataItem, StartItemAdministration, StartItemRevision"
				},
				new ConfigDefaultSetting
				{
					Name = "IsDefault",
					Value = "0",
					Comment = "Button wird im Kontextdruckmenü default gesetzt und beim Doppelklick auf einen Button verwendet.\r\n0: nein\r\n1: ja (einmalig wird beim Doppelklick der markierte Button ausgeführt!"
				}
			});
	}

	/// <summary>
	/// Maps the German or English config keyword to an entry type, ignoring case and surrounding
	/// blanks. Returns null for a missing or unknown value.
	/// </summary>
	private ToolbarEntryType? ParseExeButtonEntryType(string toolbarButtons)
	{
		if (toolbarButtons == null)
		{
			return null;
		}
		switch (((toolbarButtons != null) ? toolbarButtons.Trim().ToLower() : null) ?? string.Empty)
		{
		case "alle":
			return ToolbarEntryType.AllButtons;
		case "all":
			return ToolbarEntryType.AllButtons;
		case "dokument":
			return ToolbarEntryType.Document;
		case "dokumenttyp":
			return ToolbarEntryType.DocTab;
		case "allgemein":
			return ToolbarEntryType.Accounting;
		case "allgemeinne":
			return ToolbarEntryType.AccountingAddConfiguration;
		case "allgemeinmod":
			return ToolbarEntryType.AccountingEditConfiguration;
		case "allgemeinloe":
			return ToolbarEntryType.AccountingDeleteConfiguration;
		case "allgemeinsamm":
			return ToolbarEntryType.AccountingCollectionConfiguration;
		case "allgemeinarch":
			return ToolbarEntryType.AccountingArchiveConfiguration;
		case "allgemeinberi":
			return ToolbarEntryType.AccountingReportConfiguration;
		case "datei":
			return ToolbarEntryType.DataItem;
		case "bestellung":
			return ToolbarEntryType.OrderItem;
		case "starpropvers":
			return ToolbarEntryType.StartItemAdministration;
		case "startformkonfig":
			return ToolbarEntryType.StartItemRevision;
		default:
			return null;
		}
	}
}
