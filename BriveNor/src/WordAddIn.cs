/*
 * Adapts a running Word instance to the document add-in base class. It exposes the active
 * document's name, path, caption and version, saves it to a temporary file, and turns selected
 * built-in properties into a field dictionary. Closing is detected in two steps. The before-close
 * event records the document's full name in m_openDocs and starts a one-second timer. Each tick
 * compares that set with the names still listed in Application.Documents and reports vanished ones
 * through DocumentClosed. Shutdown reports whatever is still pending, and all access to the shared
 * set is guarded by lock(this).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace BriveNor
{
	public class WordAddIn : DocumentAddInBase
	{
		private NetOffice.WordApi.Application Application;
		/// <summary>
		/// Started only when a name is added to m_openDocs. It stops when the set empties or when
		/// the document list cannot be read.
		/// </summary>
		private Timer m_checkClosedTimer = new Timer();
		/// <summary>
		/// Full names that raised before-close but have not yet been reported as closed. Being a
		/// set, a repeated before-close for one document adds it only once.
		/// </summary>
		private HashSet<string> m_openDocs = new HashSet<string>();

		public WordAddIn(NetOffice.WordApi.Application app)
		{
			Application = app;

			Application.DocumentBeforeCloseEvent += Application_DocumentBeforeCloseEvent;
			// Any window activation refreshes the ribbon, whichever document it belongs to.
			Application.WindowActivateEvent += (Document d, Window w) => OnUpdateRibbon();

			m_checkClosedTimer.Tick += m_checkClosedTimer_Tick;
			m_checkClosedTimer.Interval = 1000;
		}

		internal override MelnoTec.DMS.OfficeApplication OfficeApplication
		{
			get { return MelnoTec.DMS.OfficeApplication.Word; }
		}

		#region DocumentAddInBase - Implementation

		public override void Shutdown()
		{
			// The timer is disabled first so no later tick reports the same names again. Each
			// pending name is then reported once and the set is emptied.
			m_checkClosedTimer.Enabled = false;

			lock (this)
			{
				if( m_openDocs.Count > 0 )
				{
					foreach( string fileName in m_openDocs )
						DocumentClosed(fileName);
					m_openDocs.Clear();
				}
			}
		}

		private void m_checkClosedTimer_Tick(object sender, EventArgs e)
		{
			lock (this)
			{
				HashSet<string> docs = new HashSet<string>();
				try
				{
				// For the one error code checked below, the tick simply returns and the timer
				// keeps running, so the listing is retried a second later.
				foreach( Document doc in Application.Documents )
					if( !docs.Contains ( doc.FullName ) )
						docs.Add ( doc.FullName );
				}
				catch (COMException ex)
				{
					// Letztes dokument im explorer geschlossen
					if (ex.ErrorCode == -2147417846)
						return;
					// Any other failure stops polling. Pending names then stay in m_openDocs until
					// Shutdown reports them.
					m_checkClosedTimer.Stop();
					return;
				}
				catch
				{
					m_checkClosedTimer.Stop();
					return;
				}
				// Iterates a copy because names are removed from the set inside the loop. Example:
				// pending {A, B}, open {B}, no background save: A is reported and removed, B stays
				// and the timer keeps running.
				foreach( string fn in m_openDocs.ToList() )
				{
					// While Word still has background saves queued, reporting is postponed to a
					// later tick even for a document no longer listed.
					if (!docs.Contains(fn) && Application.BackgroundSavingStatus <= 0 )
					{
						DocumentClosed(fn);
						m_openDocs.Remove(fn);
					}
				}
				if ( m_openDocs.Count == 0 )
					m_checkClosedTimer.Stop();
			}
		}

		private void Application_DocumentBeforeCloseEvent(Document Doc, ref bool Cancel)
		{
			lock (this)
			{
				// Cancel is never set, so the close goes ahead; the handler only records the name.
				if ( !m_openDocs.Contains( Doc.FullName ) )
				{
					m_openDocs.Add( Doc.FullName );
					m_checkClosedTimer.Start();
				}
			}
		}

		public Document Document
		{
			get { return Application.ActiveDocument; }
		}

		public override int AppMajorVersion
		{
			get
			{
				// A version of "16.0" yields 16. A first part that is not numeric would throw.
				return Convert.ToInt32(Application.Version.Split('.')[0]);
			}
		}

		public override string Name
		{
			get { return Document.Name; }
		}

		public override string WindowCaption
		{
			get { return Application.ActiveWindow.Caption + " - Microsoft Word"; }
		}

		public override string WindowClass
		{
			get { return "OpusApp"; }
		}

		public override bool CanSaveToMelveVo
		{
			get
			{
				// An unsaved "Document1" with the default save format has no extension, but the
				// format maps to ".docx", so this returns true.
				if ( !string.IsNullOrEmpty(Path.GetExtension(Document.FullName)) )
					return true;

				if (!string.IsNullOrEmpty(ExtensionForFormat()))
					return true;

				return false;
			}
		}

		public override string DocumentName
		{
			get
			{
				// "C:\a\b.doc" gives "b.doc". An extension-less "Report" saved as an XML document
				// gives "Report.docx".
				if ( !string.IsNullOrEmpty(Path.GetExtension(FullPath)) )
					return Path.GetFileName(FullPath);

				if (!string.IsNullOrEmpty(ExtensionForFormat()))
					return Path.GetFileName(FullPath) + ExtensionForFormat();

				return Path.GetFileName(FullPath);
			}
		}

		public override string FullPath
		{
			get
			{
				return Document.FullName;
			}
		}
		
		public override string SaveCurrentDocumentToTempFile()
		{
			string filename = Path.GetTempFileName();
			(Document.UnderlyingObject as System.Runtime.InteropServices.ComTypes.IPersistFile).Save(filename, false);

			// GetTempFileName already creates an empty file, so existence alone proves nothing;
			// zero length means the save produced no output. The file is deleted on a best-effort
			// basis, the user is warned, and callers receive null.
			if (!File.Exists(filename) || new FileInfo(filename).Length == 0)
			{
				// In manchen Faellen wird durch den obigen save trotz Erfolgsmeldung keine Datei erstellt sondern es erscheint lediglich ein kurz aufblitzender Dialog.
				
				try
				{
					if ( File.Exists(filename) )
						File.Delete(filename);
				}
				catch { }

				MessageBox.Show(MelnoTec.Common.tr._("Das Dokument kann von Microsoft Word nicht für die Übergabe nach MelveVo vorbereitet werden. \r\nDies tritt in der Regel auf, wenn auf Ihrem Computer „Visual Basic für Office-Anwendungen“ deaktiviert ist. \r\nWenden Sie sich bitte an Ihren Systemadministrator.\r\n\r\nSie können stattdessen das Dokument aus Word heraus auf Ihrer Festplatte speichern und dann nach MelveVo übernehmen."), MelnoTec.Common.tr._("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}

			return filename;
		}

		public override void MakeActive(string filename)
		{
			// Closing must come first: Document reads ActiveDocument, so after opening it would
			// refer to the newly opened file.
			Document.Close(WdSaveOptions.wdDoNotSaveChanges);
			Application.Documents.Open(filename).Activate();
		}

		private string ExtensionForFormat()
		{
			// SaveFormat is an int here, so each enum member is cast for comparison.
			switch (Document.SaveFormat)
			{
				case (int)WdSaveFormat.wdFormatDocument:
					return ".doc";
				case (int)WdSaveFormat.wdFormatTemplate:
					return ".dot";
				case (int)WdSaveFormat.wdFormatText:
				case (int)WdSaveFormat.wdFormatTextLineBreaks:
				case (int)WdSaveFormat.wdFormatDOSText:
				case (int)WdSaveFormat.wdFormatDOSTextLineBreaks:
					return ".txt";
				case (int)WdSaveFormat.wdFormatRTF:
					return ".rtf";
				case (int)WdSaveFormat.wdFormatUnicodeText:
					return ".txt";
				case (int)WdSaveFormat.wdFormatHTML:
					return ".htm";
				case (int)WdSaveFormat.wdFormatWebArchive:
					return ".mht";
				case (int)WdSaveFormat.wdFormatFilteredHTML:
					return ".htm";
				case (int)WdSaveFormat.wdFormatXML:
					return ".xml";
				case (int)WdSaveFormat.wdFormatXMLDocument:
					return ".docx";
				case (int)WdSaveFormat.wdFormatXMLDocumentMacroEnabled:
					return ".docm";
				case (int)WdSaveFormat.wdFormatXMLTemplate:
					return ".dotx";
				case (int)WdSaveFormat.wdFormatXMLTemplateMacroEnabled:
					return ".dotm";
				case (int)WdSaveFormat.wdFormatDocumentDefault:
					return ".docx";
				case (int)WdSaveFormat.wdFormatPDF:
					return ".pdf";
				case (int)WdSaveFormat.wdFormatXPS:
					return ".xps";
				case (int)WdSaveFormat.wdFormatOpenDocumentText:
					return ".odt";
			}

			// Formats not listed give no extension, so CanSaveToMelveVo is false for a path
			// without one.
			return null;
		}

		protected override Dictionary<string, string> GetDocumentFields()
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();

			string documentName = Path.GetFileNameWithoutExtension(DocumentName);
			// Matches names ending in an underscore and four hex digits; "Offer_1a2F" (length 10)
			// is cut by 5 to "Offer".
			Regex MacGuidRegex = new Regex("^.*_[0-9a-fA-F]{4}$");
			if ( MacGuidRegex.IsMatch(documentName) )
				documentName = documentName.Substring(0, documentName.Length - 5); // _Guid aus exsitierenden Dokumenten rausschneiden

			fields["document_name"] = documentName;

			// Every mapped key is preset to an empty string, so it exists even when the property
			// is absent or cannot be read.
			foreach (string propertyName in DocumentPropertyMapping.Values)
				fields[propertyName] = "";

			// If the cast yields null, no property is read and only the empty defaults remain.
			DocumentProperties builtInDocProps = Document.BuiltInDocumentProperties as DocumentProperties;
			if (builtInDocProps != null)
			{
				foreach (DocumentProperty property in builtInDocProps)
				{
					try
					{
						string docPropKey;
						// Nur ausgewaehlte Attribute befuellen
						if (!DocumentPropertyMapping.TryGetValue(property.Name, out docPropKey))
							continue;

						// A null value becomes an empty string. A property that throws keeps its
						// empty default.
						fields[docPropKey] = property.Value?.ToString() ?? "";
					}
					catch					// Einige eigenschaften lassen sich nicht ohne Fehlermeldung abfragen
					{ }
				}
			}

			return fields;
		}
		#endregion
	}
}
