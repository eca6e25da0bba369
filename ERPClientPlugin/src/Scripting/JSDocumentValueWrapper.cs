using System;
using System.Linq;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.Common;
using MelnoTec.ERP.Util;
using MelnoTec.ERP.Connection;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
	/// <summary>
	/// This class describes an instance of DMS in scripts.
	/// </summary>
	[NoDefaultScriptAccess]
	public class JSDocumentValueWrapper : JSPropertyWrapper {
		private IDocumentValueModel m_model;
		private EntityEditModel m_editModel;

		internal JSDocumentValueWrapper(ScriptContext ctx, EntityEditModel editModel, IDocumentValueModel model) {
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
		/// Gets the link.
		/// </summary>
		[ScriptMember]
		[Obsolete]
		public string Link {
			[ScriptMember]
			get {
				ScriptContext.WarnDeprecated("The usage of links is deprecated. Use .filename instead");

				// Only the link part is returned; any parsing failure is logged and gives null.
				var val = m_model.Value;
				try {
					DMSHelper.GetLinkParts(m_editModel.Addon.Connection, val, out _, out string link);
					return link;
				} catch (Exception ex) { Logging.WriteException(ex); }
				return null;
			}
		}

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		[ScriptMember("FileName")]
		[Obsolete]
		public string FilenameInt {
			[ScriptMember]
			get {
				ScriptContext.WarnDeprecatedNewName("filename", "filename");
				return Filename;
			}
		}

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		[ScriptMember("filename")]
		public string Filename {
			[ScriptMember]
			get {
				// Failures while resolving the name are logged and turned into null so scripts
				// never see an exception here.
				var val = m_model.Value;
				try {
					return DMSHelper.GetLinkName(m_editModel.Addon.Connection, val);
				} catch (Exception ex) { Logging.WriteException(ex); }
				return null;
			}
		}

		/// <summary>
		/// Opens the current file.
		/// </summary>
		[ScriptMember("Open")]
		[Obsolete]
		public void OpenDep() {
			ScriptContext.WarnDeprecatedNewName("Open", "open");
			Open();
		}

		/// <summary>
		/// Gets a value indicating whether <see cref="Open"/> can run.
		/// </summary>
		[ScriptMember("canOpen")]
		public bool CanOpen {
			get {
				return m_model.ScriptOpenFileCommand?.CanExecute(null) == true;
			}
		}

		/// <summary>
		/// Opens the current file.
		/// </summary>
		[ScriptMember("open")]
		public void Open() {
			if (m_model.ScriptOpenFileCommand?.CanExecute(null) == true)
				m_model.ScriptOpenFileCommand.Execute(null);
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Edits the current file
		/// </summary>
		[ScriptMember("Edit")]
		[Obsolete]
		public void EditDep() {
			ScriptContext.WarnDeprecatedNewName("Edit", "edit");
			Edit();
		}

		/// <summary>
		/// Gets a value indicating whether <see cref="Edit"/> can run.
		/// </summary>
		[ScriptMember("canEdit")]
		public bool CanEdit {
			get {
				return m_model.ScriptEditFileCommand?.CanExecute(null) == true;
			}
		}

		/// <summary>
		/// Edits the current file
		/// </summary>
		[ScriptMember("edit")]
		public void Edit() {
			if (m_model.ScriptEditFileCommand?.CanExecute(null) == true)
				m_model.ScriptEditFileCommand.Execute(null);
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Performs an ocr on the current file.
		/// </summary>
		[ScriptMember("PerformOCR")]
		[Obsolete]
		public void PerformOCRDep() {
			ScriptContext.WarnDeprecatedNewName("PerformOCR", "performOCR");
			PerformOCR();
		}

		/// <summary>
		/// Gets a value indicating whether <see cref="PerformOCR"/> can run.
		/// </summary>
		[ScriptMember("canPerformOCR")]
		public bool CanPerformOCR {
			get {
				return m_model.ScriptPerformOcrCommand?.CanExecute(null) == true;
			}
		}

		/// <summary>
		/// Performs an ocr on the current file.
		/// </summary>
		[ScriptMember("performOCR")]
		public void PerformOCR() {
			if (m_model.ScriptPerformOcrCommand?.CanExecute(null) == true)
				m_model.ScriptPerformOcrCommand.Execute(null);
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Sends a e-mail for the current Link
		/// </summary>
		[ScriptMember("SendMail")]
		[Obsolete]
		public bool SendMailDep() {
			ScriptContext.WarnDeprecatedNewName("SendMail", "sendMail");
			return SendMail();
		}

		/// <summary>
		/// Gets a value indicating whether <see cref="SendMail"/> can run.
		/// </summary>
		[ScriptMember("canSendMail")]
		public bool CanSendMail {
			get {
				return m_model.CanSendMailScript;
			}
		}

		/// <summary>
		/// Sends a e-mail for the current Link
		/// </summary>
		[ScriptMember("sendMail")]
		public bool SendMail() {
			if (m_model.CanSendMailScript)
				return m_model.SendMailScript();
			else
				throw new Exception(tr._("Action not available"));
		}


		/// <summary>
		/// Creates this instance.
		/// </summary>
		[ScriptMember("Create")]
		[Obsolete]
		public void CreateDep() {
			ScriptContext.WarnDeprecatedNewName("Create", "updateContent");
			// Creating takes precedence over updating when both are possible, matching the
			// updateContent setter.
			if (m_model.ScriptCanCreateFile)
				m_model.CreateFile = true;
			else if (m_model.ScriptCanUpdateFile)
				m_model.UpdateFile = true;
			else 
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Create a new version of this document.
		/// </summary>
		[ScriptMember("CreateVersion")]
		[Obsolete]
		public void CreateVersionDep() {
			ScriptContext.WarnDeprecatedNewName("CreateVersion", "createVersion");
			if (m_model.ScriptCanCreateVersion)
				m_model.CreateVersion = true;
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		[ScriptMember("Reset")]
		[Obsolete]
		public void Reset() {
			// Reset stays reachable for older scripts; the same effect is available through assign
			// with null.
			ScriptContext.WarnDeprecated("Create", tr._("Use .assign(null)"));
			if (m_model.ResetCommand?.CanExecute(null) == true)
				m_model.ResetCommand.Execute(null);
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Prints this instance.
		/// </summary>
		[ScriptMember("Print")]
		[Obsolete]
		public bool PrintDep() {
			ScriptContext.WarnDeprecatedNewName("Print", "print");
			if (m_model.CanPrintFileScript)
				return m_model.PrintFileScript();
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be printed.
		/// </summary>
		[ScriptMember("canPrint")]
		public bool CanPrint =>
			m_model.CanPrintFileScript;

		/// <summary>
		/// Prints this instance.
		/// </summary>
		[ScriptMember("print")]
		public bool Print() {
			if (m_model.CanPrintFileScript)
				return m_model.PrintFileScript();
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Converts this instance into a string
		/// </summary>
		[ScriptMember]
		public object valueOf() {
			// Scripts converting this wrapper to a primitive or string get the file name, which
			// may be null.
			return Filename;
		}
		
		/// <summary>
		/// Converts this instance into a string
		/// </summary>
		[ScriptMember]
		public object toString() {
			return Filename;
		}

		/// <summary>
		/// Gets a value indicating whether the content of this document can be set
		/// </summary>
        [ScriptMember("canUpdateContent")]
        public bool CanUpdateContent {
			[ScriptMember]
			get {
				// True when either path exists; the setter picks create first.
				return m_model.ScriptCanCreateFile || m_model.ScriptCanUpdateFile;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether it is tried to update the content of this document
		/// </summary>
        [ScriptMember("updateContent")]
        public bool UpdateContent {
			[ScriptMember]
			get {
				return m_model.CreateFile || m_model.UpdateFile;
			}
			[ScriptMember]
			set {
				// Setting true picks exactly one flag, creation before update, and throws when
				// neither is allowed.
				if (value) {
					if (m_model.ScriptCanCreateFile) {
						m_model.CreateFile = true;
						return;
					}
					if (m_model.ScriptCanUpdateFile) {
						m_model.UpdateFile = true;
						return;
					}
					throw new Exception(tr._("Action not available"));
				} else {
					// Setting false clears both flags, so a later true can choose afresh.
					if (m_model.UpdateFile)
						m_model.UpdateFile = false;
					if (m_model.CreateFile)
						m_model.CreateFile = false;
				}
			}
		}


		/// <summary>
		/// Gets a value indicating whether a new version of the document can be created
		/// </summary>
        [ScriptMember("canCreateVersion")]
        public bool CanCreateVersion {
			[ScriptMember]
			get {
				return m_model.ScriptCanCreateVersion;
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether it is tried to create a new version of the document
		/// </summary>
        [ScriptMember("createVersion")]
        public bool CreateVersion {
			[ScriptMember]
			get {
				return m_model.CreateVersion;
			}
			[ScriptMember]
			set {
				// Only enabling is guarded; disabling is always accepted.
				if (value) {
					if (CanCreateVersion)
						m_model.CreateVersion = true;
					else
						throw new Exception(tr._("Action not available"));
				} else
					m_model.CreateVersion = false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether a checkout exists
		/// </summary>
        [ScriptMember("hasCheckout")]
        public bool HasCheckout {
			[ScriptMember]
			get {
				return m_model.HasCheckout;
			}
		}

		/// <summary>
		/// Gets a value indicating if the checkout can be stoped
		/// </summary>
        [ScriptMember("canStopCheckout")]
        public bool CanStopCheckout {
			[ScriptMember]
			get {
				return m_model.CanStopCheckoutScript();
			}
		}

		/// <summary>
		/// Stops the checkout
		/// </summary>
        [ScriptMember("stopCheckout")]
        public void StopCheckout() {
			// Throws instead of silently ignoring the call so scripts notice an unavailable
			// checkout stop.
			if (m_model.CanStopCheckoutScript())
				m_model.StopCheckoutScript();
			else
				throw new Exception(tr._("Action not available"));
		}

		/// <summary>
		/// Gets the document object
		/// </summary>
		[ScriptMember("getObject")]
		public DMS.FileObject GetObject() {
			var val = m_model.Value;
			try {
				DMSHelper.GetLinkParts(ScriptContext.Addon.Connection, val, out _, out string link);
				var file = DMSHelper.GetFileFromDMSLink(ScriptContext.Addon.Connection, link);
				if (file == null) return null;
				// The file object is built from the file and its first entry; a missing file or
				// entry gives null and exceptions are logged.
				var fileEntry = ScriptContext.Addon.Connection.GetEntries(file.Id).FirstOrDefault();
				if (fileEntry == null) return null;
				return new DMS.FileObject(ScriptContext, fileEntry, file);
			} catch (Exception ex) { Logging.WriteException(ex); }
			return null;
		}

		/// <summary>
		/// Gets a value indicating whether a document can be assigned.
		/// </summary>
		[ScriptMember("canAssign")]
		public bool CanAssign {
			[ScriptMember]
			get {
				return m_model.ScriptCanAssignFile;
			}
		}

		/// <summary>
		/// Assigns a document
		/// </summary>
		[ScriptMember("assign")]
		public void Assign(DMS.FileObject file) {
			// A null file object passes null on, which resets the field when that is allowed.
			AssignInt(file?.Id);
		}

		/// <summary>
		/// Assigns a document
		/// </summary>
		[ScriptMember("assign")]
		public void Assign(JSDocumentValueWrapper doc) {
			AssignInt(doc?.RawValue);
		}

		/// <summary>
		/// Assigns a document
		/// </summary>
		[ScriptMember("assign")]
		public void Assign(string raw) {
			AssignInt(raw);
		}

		private void AssignInt(string raw) {
			if (!CanAssign)
				throw new Exception(tr._("Document cannot be assigned"));
			// Empty input is treated like null; a value with a line break is resolved into a link
			// first.
			if (string.IsNullOrEmpty(raw))
				raw = null;
			else if (raw.Contains("\n")) // assume a dms local folder link
				raw = DMSHelper.GetLinkLink(ScriptContext.Addon.Connection, raw);

			// The resolved value is tested again since resolution may produce nothing; then reset
			// is used or an exception raised.
			if (string.IsNullOrEmpty(raw))
				if (m_model.ResetCommand?.CanExecute(null) == true)
					m_model.ResetCommand.Execute(null);
				else
					throw new Exception(tr._("No value provided for document"));
			else
				m_model.SetFile(raw);
		}
	}
}
