/*
 * Reads executable-action entries from an XML configuration and returns those that apply to a
 * selected node. The constructor picks a user-path configuration or a default one. LoadActions
 * walks every "Exe" entry under "ExeActions" and drops entries whose Path does not match the
 * node's display path, using PathMatches. It also drops entries missing Name or ExePath, and turns
 * the EntryType text into a toolbar type with ParseExeButtonEntryType. When nothing survives,
 * CreateDefaultSettings writes commented default keys into that section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ExeActions;

internal sealed class ExeActionConfig
{
	/// <summary>
	/// Assigned once by the constructor through SetConfig; every read in this class goes through
	/// GetConfig.
	/// </summary>
	private IConfig _cfg;

	public ExeActionConfig(string strUserPath)
	{
		// A null or empty user path selects the XmlConfig overload without a path; both branches
		// pass the same 30.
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
	/// nodePathParts are the node's path segments and configuredPath is the configured path. With
	/// subdirs off, the segment counts must be equal. With it on, the configured path may be a
	/// prefix of the node path: "A/B" matches node "A/B/C" but not "A".
	/// </summary>
	private bool PathMatches(string[] nodePathParts, string configuredPath, bool subdirs)
	{
		// Both separators split, and empty segments are dropped, so "/A//B/" gives ["A","B"]. A
		// path made only of separators gives zero parts and then matches every node when subdirs
		// is on, but only a node with an empty path when it is off.
		string[] configuredParts = configuredPath.Split(new char[2] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
		if (!subdirs && configuredParts.Length != nodePathParts.Length)
		{
			return false;
		}
		// Only reached with subdirs on; a longer configured path cannot be a prefix, and this
		// check keeps the loop index inside nodePathParts.
		if (configuredParts.Length > nodePathParts.Length)
		{
			return false;
		}
		for (int i = 0; i < configuredParts.Length; i++)
		{
			if (!nodePathParts[i].Equals(configuredParts[i], StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}
		}
		return true;
	}

	public List<ExeAction> LoadActions(IDMSSystemItem onKnoten)
	{
		List<ExeAction> list = new List<ExeAction>();
		IConfig[] listSetting = GetConfig().GetListSetting("ExeActions", "Exe");
		// A null node or null DisplayPath becomes zero parts, so only entries without a Path, or
		// with separator-only paths, match it.
		string nodePath = ((onKnoten != null) ? onKnoten.DisplayPath : null) ?? string.Empty;
		string[] nodePathParts = nodePath.Split(new char[2] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
		foreach (IConfig config in listSetting)
		{
			string path = config.GetStringSetting("Path");
			// An entry without a Path applies to every node.
			if (!string.IsNullOrEmpty(path))
			{
				bool subdirs = config.GetBoolSetting("Subdirs", true);
				if (!PathMatches(nodePathParts, path, subdirs))
				{
					continue;
				}
			}
			string name = config.GetStringSetting("Name");
			string exePath = config.GetStringSetting("ExePath");
			string args = config.GetStringSetting("Args");
			bool addToContextMenu = config.GetBoolSetting("AddToContextMenu", true);
			bool isDefault = config.GetBoolSetting("IsDefault", false);
			string entryType = config.GetStringSetting("EntryType");
			// Name and ExePath are required; Args may stay null because ProcessRunner replaces a
			// null argument string with an empty one.
			if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(exePath))
			{
				list.Add(new ExeAction
				{
					Name = name,
					Path = exePath,
					CommandLineArguments = args,
					AddToContextMenu = addToContextMenu,
					IsDefault = isDefault,
					EntryType = ParseExeButtonEntryType(entryType)
				});
			}
		}
		// Also happens when entries exist but none match this node, so defaults are written on any
		// empty result.
		if (list.Count == 0)
		{
			CreateDefaultSettings();
		}
		return list;
	}

	private void CreateDefaultSettings()
	{
		// The values "1", "1" and "0" for Subdirs, AddToContextMenu and IsDefault match the
		// fallbacks used by LoadActions.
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

	private ToolbarEntryType? ParseExeButtonEntryType(string toolbarButtons)
	{
		if (toolbarButtons == null)
		{
			return null;
		}
		// Trimmed and lower-cased first, so " Alle " and "ALL" both give AllButtons; empty or
		// unknown text yields null, like a missing setting.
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
