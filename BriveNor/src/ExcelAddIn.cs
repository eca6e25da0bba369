using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NetOffice.ExcelApi;

namespace BriveNor
{
	/// <summary>
	/// The add-in in Excel: the active workbook is what is saved into MelveVo, and a closed workbook
	/// is reported as the Word and PowerPoint add-ins report theirs.
	/// </summary>
	public class ExcelAddIn : DocumentAddInBase
	{
		private NetOffice.ExcelApi.Application Application;
		private System.Windows.Forms.Timer m_checkClosedTimer = new System.Windows.Forms.Timer();
		private HashSet<string> m_openDocs = new HashSet<string>();

		public ExcelAddIn(NetOffice.ExcelApi.Application app)
		{
			Application = app;
			Application.WorkbookBeforeCloseEvent += Application_WorkbookBeforeCloseEvent;
			Application.WindowActivateEvent += (Workbook wb, Window wnd) => OnUpdateRibbon();
			m_checkClosedTimer.Tick += m_checkClosedTimer_Tick;
			m_checkClosedTimer.Interval = 1000;
		}

		internal override MelnoTec.DMS.OfficeApplication OfficeApplication
		{
			get { return MelnoTec.DMS.OfficeApplication.Excel; }
		}

		public override void Shutdown()
		{
			m_checkClosedTimer.Enabled = false;
			lock (this)
			{
				foreach (string file in m_openDocs)
					DocumentClosed(file);
				m_openDocs.Clear();
			}
		}

		/// <summary>
		/// A close can still be cancelled in the before-close event, so a queued name is reported
		/// only once it is gone from Workbooks.
		/// </summary>
		void m_checkClosedTimer_Tick(object sender, EventArgs e)
		{
			lock (this)
			{
				HashSet<string> docs = new HashSet<string>();
				try
				{
					foreach (Workbook wb in Application.Workbooks)
						docs.Add(wb.FullName);
				}
				catch (System.Runtime.InteropServices.COMException com)
				{
					if (com.ErrorCode != -2147417846)
						m_checkClosedTimer.Stop();
					return;
				}
				catch
				{
					m_checkClosedTimer.Stop();
					return;
				}

				foreach (string name in m_openDocs.ToList())
				{
					if (!docs.Contains(name))
					{
						DocumentClosed(name);
						m_openDocs.Remove(name);
					}
				}

				if (m_openDocs.Count == 0)
					m_checkClosedTimer.Stop();
			}
		}

		private void Application_WorkbookBeforeCloseEvent(Workbook Wb, ref bool Cancel)
		{
			lock (this)
			{
				if (m_openDocs.Add(Wb.FullName))
					m_checkClosedTimer.Start();
			}
		}

		public Workbook Document
		{
			get { return Application.ActiveWorkbook; }
		}

		public override int AppMajorVersion
		{
			get { return Convert.ToInt32(Application.Version.Split('.')[0]); }
		}

		public override string Name
		{
			get { return Document.Name; }
		}

		public override string WindowCaption
		{
			get { return Application.ActiveWindow.Caption + " - Microsoft Excel"; }
		}

		public override string WindowClass
		{
			get { return "XLMAIN"; }
		}

		public override bool CanSaveToMelveVo
		{
			get { return true; }
		}

		public override string DocumentName
		{
			get
			{
				// A new workbook has no extension yet; SaveCopyAs writes it in the default format.
				if (!String.IsNullOrEmpty(System.IO.Path.GetExtension(Document.FullName)))
					return System.IO.Path.GetFileName(Document.FullName);
				else
					return System.IO.Path.GetFileName(Document.FullName) + ".xlsx";
			}
		}

		public override string FullPath
		{
			get { return Document.FullName; }
		}

		public override string SaveCurrentDocumentToTempFile()
		{
			string tempFile = System.IO.Path.GetTempFileName();
			Document.SaveCopyAs(tempFile);
			return tempFile;
		}

		public override void MakeActive(string filename)
		{
			Document.Close(false);
			Application.Workbooks.Open(filename);
		}

		protected override Dictionary<string, string> GetDocumentFields()
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();

			// A checkout copy's name ends in an underscore and four hex digits, which are cut off.
			string doc_name = System.IO.Path.GetFileNameWithoutExtension(DocumentName);
			Regex rx = new Regex("^.*_[0-9a-fA-F]{4}$");
			if (rx.IsMatch(doc_name))
				doc_name = doc_name.Substring(0, doc_name.Length - 5);

			fields["document_name"] = doc_name;

			foreach (string value in DocumentPropertyMapping.Values)
				fields[value] = "";

			var builtin = Document.BuiltinDocumentProperties as NetOffice.OfficeApi.DocumentProperties;
			if (builtin != null)
			{
				foreach (NetOffice.OfficeApi.DocumentProperty prop in builtin)
				{
					try
					{
						string name;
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
