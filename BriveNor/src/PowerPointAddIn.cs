/*
 * Connects PowerPoint, driven through NetOffice, to the shared document add-in contract: it
 * reports the active presentation's name, path and window, saves a temporary copy of it, and
 * collects its built-in properties as named fields. A presentation is reported as closed only once
 * it has left Application.Presentations. The close event records its full name and starts a
 * one-second timer, and each tick reports the recorded names that are no longer listed. Shutdown
 * reports whatever is still pending, and every access to the pending set is made under lock(this).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.PowerPointApi.Events;
using NetOffice.PowerPointApi;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using NetOffice.PowerPointApi.Enums;
using MelnoTec.Common;

namespace BriveNor
{
	public class PowerPointAddIn : DocumentAddInBase
	{
		/// <summary>
		/// Every member that reads Document goes through ActivePresentation, so those members need
		/// an active presentation.
		/// </summary>
		private NetOffice.PowerPointApi.Application Application;
		private System.Windows.Forms.Timer m_checkClosedTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Holds the full names whose close event has fired but which have not yet been reported
		/// through DocumentClosed; as a set, a name that closes twice is pending only once.
		/// </summary>
		private HashSet<string> m_openDocs = new HashSet<string>();

		public PowerPointAddIn(NetOffice.PowerPointApi.Application app)
		{
			Application = app;
			Application.PresentationCloseEvent += new Application_PresentationCloseEventHandler(Application_PresentationCloseEvent);
			Application.WindowActivateEvent += (Presentation pres, DocumentWindow wnd) => OnUpdateRibbon();
			m_checkClosedTimer.Tick += m_checkClosedTimer_Tick;
			m_checkClosedTimer.Interval = 1000;
		}

		internal override MelnoTec.DMS.OfficeApplication OfficeApplication
		{
			get
			{
				return MelnoTec.DMS.OfficeApplication.PowerPoint;
			}
		}

		public override void Shutdown()
		{
			// The timer is disabled first so that no tick runs against the set while it is flushed
			// and cleared.
			m_checkClosedTimer.Enabled = false;
			lock (this)
			{
				if (m_openDocs.Count > 0)
				{
					foreach (string file in m_openDocs)
						DocumentClosed(file);
					m_openDocs.Clear();
				}
			}
		}

		void m_checkClosedTimer_Tick(object sender, EventArgs e)
		{
			lock (this)
			{
				HashSet<string> docs = new HashSet<string>();
				try
				{
					// Takes a snapshot of the presentations that are still open; a pending name is
					// reported only when it is missing from this snapshot.
					foreach (Presentation pres in Application.Presentations)
					{
						if (!docs.Contains(pres.FullName))
							docs.Add(pres.FullName);
					}
				}
				catch (System.Runtime.InteropServices.COMException com)
				{
					// A COM error with this one specific code leaves the timer running, so the
					// next tick retries; any other COM error stops polling. In both cases the
					// pending names stay in the set and are not reported.
					if (com.ErrorCode != -2147417846)
						m_checkClosedTimer.Stop();
					return;
				}
				catch
				{
					m_checkClosedTimer.Stop();
					return;
				}

				// The loop runs over a ToList copy because names are removed from m_openDocs
				// inside it.
				foreach (string name in m_openDocs.ToList())
				{
					if (!docs.Contains(name))
					{
						DocumentClosed(name);
						m_openDocs.Remove(name);
					}
				}

				// Polling stops once nothing is pending, and the next close event starts it again.
				if (m_openDocs.Count == 0)
					m_checkClosedTimer.Stop();
			}
		}

		private void Application_PresentationCloseEvent(Presentation Pres)
		{
			lock (this)
			{
				if (!m_openDocs.Contains(Pres.FullName))
				{
					m_openDocs.Add(Pres.FullName);
					m_checkClosedTimer.Start();
				}
			}
		}

		public Presentation Document
		{
			get
			{
				return Application.ActivePresentation;
			}
		}

		public override int AppMajorVersion
		{
			get
			{
				// The major version is the part before the first dot, so a Version of "16.0" gives
				// 16.
				return Convert.ToInt32(Application.Version.Split('.')[0]);
			}
		}

		public override string Name
		{
			get
			{
				return Document.Name;
			}
		}

		public override string WindowCaption
		{
			get 
			{
				return Application.ActiveWindow.Caption + " - Microsoft PowerPoint";
			}
		}

		public override string WindowClass
		{
			get
			{
				return "PPTFrameClass";
			}
		}

		public override bool CanSaveToMelveVo
		{
			get
			{
				return true;
			}
		}

		public override string DocumentName
		{
			get 
			{
				// A full name without an extension gets ".pptx" added, so "Deck1" becomes
				// "Deck1.pptx".
				if (!String.IsNullOrEmpty(System.IO.Path.GetExtension(Document.FullName)))
					return System.IO.Path.GetFileName(Document.FullName);
				else
					return System.IO.Path.GetFileName(Document.FullName) + ".pptx";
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
			string tempFile = System.IO.Path.GetTempFileName();
			// Without an extension the copy is saved explicitly as an Open XML presentation, to
			// match the ".pptx" name that DocumentName reports. The caller receives the path of
			// the temp file.
			if (!String.IsNullOrEmpty(System.IO.Path.GetExtension(Document.FullName)))
				Document.SaveCopyAs(tempFile);
			else
				Document.SaveCopyAs(tempFile, PpSaveAsFileType.ppSaveAsOpenXMLPresentation);
			return tempFile;
		}

		public override void MakeActive(string filename)
		{
			// Closes the active presentation before opening filename, so the newly opened file
			// takes its place.
			Document.Close();
			Application.Presentations.Open(filename);
		}

		protected override Dictionary<string, string> GetDocumentFields()
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();

			// Check if we are in browse mode and remove browse ID from filename if this is  the case
			string doc_name = System.IO.Path.GetFileNameWithoutExtension(DocumentName);
			// A name that ends in an underscore plus four hex digits loses those five characters,
			// so "Report_1a2F" becomes "Report".
			Regex rx = new Regex("^.*_[0-9a-fA-F]{4}$");
			if (rx.IsMatch(doc_name))
				doc_name = doc_name.Substring(0, doc_name.Length - 5);

			fields["document_name"] = doc_name;

			// Every mapped field starts out empty, so it is present even when the presentation
			// lacks that property.
			foreach (string value in DocumentPropertyMapping.Values)
				fields[value] = "";

			NetOffice.OfficeApi.DocumentProperties builtin = Document.BuiltInDocumentProperties as NetOffice.OfficeApi.DocumentProperties;
			if (builtin != null)
			{
				foreach (NetOffice.OfficeApi.DocumentProperty prop in builtin)
				{
					try
					{
						string name;
						// Properties that have no mapping are skipped. A failure while reading one
						// property leaves its field empty and moves on to the next.
						if (!DocumentPropertyMapping.TryGetValue(prop.Name, out name))
							continue;

						fields[name] = (prop.Value)?.ToString() ?? "";
					}
					catch
					{
					}
				}
			}

			return fields;
		}
	}
}
