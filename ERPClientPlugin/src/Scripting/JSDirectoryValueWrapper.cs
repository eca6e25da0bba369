using System;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.Common;
using DevExpress.Xpf.Bars;
using MelnoTec.ERP.Connection;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
	/// <summary>
	/// This class describes an instance of DMS in scripts.
	/// </summary>
	[NoDefaultScriptAccess]
	public class JSDirectoryValueWrapper : JSPropertyWrapper {
		private IDirectoryValueModel m_model;
		private EntityEditModel m_editModel;

		internal JSDirectoryValueWrapper(ScriptContext ctx, EntityEditModel editModel, IDirectoryValueModel model) {
			ScriptContext = ctx;
			m_editModel = editModel;
			m_model = model;
		}

		/// <summary>
		/// Gets the script context.
		/// </summary>
		internal ScriptContext ScriptContext { get; }

		/// <summary>
		/// Raw link from json value
		/// </summary>
		internal string RawValue => m_model.Value;

		/// <summary>
		/// Gets the link to this directory.
		/// </summary>
		[ScriptMember("Link")]
		[Obsolete]
		public string Link {
			[ScriptMember]
			get {
				ScriptContext.WarnDeprecated("The usage of links is deprecated. Use .filename instead");
				return LinkInt;
			}
		}

		/// <summary>
		/// Gets the link of this directory.
		/// </summary>
		private string LinkInt {
			get {
				var val = m_model.Value;
				try {
					// A value that cannot be split into parts is logged and reported to scripts as
					// null rather than thrown.
					DMSHelper.GetLinkParts(m_editModel.Addon.Connection, val, out _, out string link);
					return link;
				} catch (Exception ex) { Logging.WriteException(ex); }
				return null;
			}
		}

		/// <summary>
		/// Gets the path of this directory.
		/// </summary>
		[ScriptMember("Path")]
		[Obsolete]
		public string Path {
			[ScriptMember]
			get {
				ScriptContext.WarnDeprecatedNewName("path", "name");
				try {
					// Built from the extracted link, not the raw value, so any failure in that
					// step also yields null here.
					var dir = DMSHelper.GetFolderFromDMSLink(m_editModel.Addon.Connection, LinkInt);
					if (dir == null)
						return null;
					// The parent path and the folder name are joined with the platform separator,
					// e.g. "Projects" and "2024" give "Projects\2024" on Windows.
					return dir.Path + System.IO.Path.DirectorySeparatorChar + dir.Name;
				} catch (Exception ex) { Logging.WriteException(ex); }
				return null;
			}
		}

		/// <summary>
		/// Creates the directory.
		/// </summary>
		[ScriptMember("Create")]
		[Obsolete]
		public void CreateDep() {
			ScriptContext.WarnDeprecatedNewName("Create", "create");
			Create();
		}

		/// <summary>
		/// Gets the name of this directory.
		/// </summary>
		[ScriptMember("name")]
		public string Name {
			[ScriptMember]
			get {
				// An empty or null field value is returned as null without contacting the server.
				var link = m_model.Value;
				if (string.IsNullOrEmpty(link))
					return null;

				return DMSHelper.GetLinkName(ScriptContext.Addon.Connection, link);
			}
		}

		/// <summary>
		/// Creates the directory.
		/// </summary>
		[ScriptMember("create")]
		public void Create() {
			// The command may be absent on the model; null and not executable both lead to the
			// same exception.
			if (m_model.ScriptCreateDirectoryCommand?.CanExecute(null) == true)
				m_model.ScriptCreateDirectoryCommand.Execute(null);
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		[ScriptMember("Reset")]
		[Obsolete]
		public void Reset() {
			ScriptContext.WarnDeprecated("Create", tr._("Use .assign(null)"));
			if (m_model.ResetDirectoryCommand?.CanExecute(null) == true)
				m_model.ResetDirectoryCommand.Execute(null);
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Converts this instance into a string
		/// </summary>
		[ScriptMember]
		public object valueOf() {
			// Script conversion of this object goes through the deprecated Path getter, so it also
			// emits a deprecation warning.
			return Path;
		}

		/// <summary>
		/// Converts this instance into a string
		/// </summary>
		[ScriptMember]
		public object toString() {
			return Path;
		}

		/// <summary>
		/// Gets the directory object
		/// </summary>
		[ScriptMember("getObject")]
		public DMS.DirectoryObject GetObject() {
			var val = m_model.Value;
			try {
				DMSHelper.GetLinkParts(ScriptContext.Addon.Connection, val, out _, out string link);
				var dir = DMSHelper.GetFolderFromDMSLink(ScriptContext.Addon.Connection, link);
				if (dir == null) return null;
				// The directory wrapper needs both the folder and its first entry; when either is
				// missing scripts get null.
				var dirEntry = ScriptContext.Addon.Connection.GetEntries(dir.Id).FirstOrDefault();
				if (dirEntry == null) return null;
				return new DMS.DirectoryObject(ScriptContext, dirEntry, dir);
			} catch (Exception ex) { Logging.WriteException(ex); }
			return null;
		}

		/// <summary>
		/// Gets a value indicating whether a directory can be assigned.
		/// </summary>
		[ScriptMember("canAssign")]
		public bool CanAssign {
			[ScriptMember]
			get {
				return m_model.CanAssignDirectory();
			}
		}

		/// <summary>
		/// Assigns a directory
		/// </summary>
		[ScriptMember("assign")]
		public void Assign(DMS.DirectoryObject dir) {
			// A null directory object is passed on as null, which AssignInt treats as a request to
			// reset.
			AssignInt(dir?.Id);
		}

		/// <summary>
		/// Assigns a directory
		/// </summary>
		[ScriptMember("assign")]
		public void Assign(JSDirectoryValueWrapper dir) {
			AssignInt(dir?.RawValue);
		}

		/// <summary>
		/// Assigns a directory
		/// </summary>
		[ScriptMember("assign")]
		public void Assign(string raw) {
			AssignInt(raw);
		}

		private void AssignInt(string raw) {
			if (!CanAssign)
				throw new Exception(tr._("Directory cannot be assigned"));
			// Empty strings are normalized to null so both reach the reset branch.
			if (string.IsNullOrEmpty(raw))
				raw = null;
			else if (raw.Contains("\n")) // assume a dms local folder link
				raw = DMSHelper.GetLinkLink(ScriptContext.Addon.Connection, raw);

			// Checked again because resolving a multi-line link can itself yield an empty result.
			if (string.IsNullOrEmpty(raw))
				if (m_model.ResetDirectoryCommand?.CanExecute(null) == true)
					m_model.ResetDirectoryCommand.Execute(null);
				else
					throw new Exception(tr._("No value provided for directory"));
			else
				m_model.AssignDirectory(raw);
		}
	}
}
