/*
 * Backs the report designer's storage with a MelveVo DMS connection; create, open and load report
 * nothing, so only Save does work. Save serializes a ReportObject into memory. For save-as or a
 * report without SourceUrl, it asks for a target through a save dialog and then creates or
 * overwrites that file. Otherwise it overwrites the file behind the existing SourceUrl. Uploads
 * run on a background task behind a wait window that shares one WaitWindowStatus. Errors are shown
 * in a message box and make Save return null.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.Reporting;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.UI;
using SaveFileResult = MelnoTec.DMS.ClientPlugin.API.SaveFileResult;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class MelveVoReportStorage : IReportStorage
	{
		/// <summary>
		/// Shared by both save paths: the background task writes its progress text here while
		/// WaitWindow.Show displays it.
		/// </summary>
		private WaitWindowStatus wwStatus = new WaitWindowStatus();

		private MelveVoConnection myconnection;

		private IParentWindow myparenwindow;

		private string _initialDirectory;

		public MelveVoReportStorage(IParentWindow pwin, MelveVoConnection connection)
		{
			myconnection = connection;
			myparenwindow = pwin;
		}

		public string InitialDirectory
		{
			get { return _initialDirectory; }
			set { _initialDirectory = value; }
		}

		public bool CanCreateNew()
		{
			return false;
		}

		public bool CanOpen()
		{
			return false;
		}

		public XtraReport CreateNew()
		{
			return null;
		}

		public XtraReport CreateNewSubreport()
		{
			return null;
		}

		public string GetErrorMessage(Exception exception)
		{
			// Logs the full exception but hands the designer only its message.
			Logging.WriteException(exception);
			return exception.Message;
		}

		public XtraReport Load(string reportID, IReportSerializer designerReportSerializer)
		{
			return null;
		}

		public string Open(IReportDesignerUI designer)
		{
			return null;
		}

		public string Save(string reportID, IReportProvider reportProvider, bool saveAs, string reportTitle, IReportDesignerUI designer)
		{
			try
			{
				ReportObject report = reportProvider.GetReport() as ReportObject;
				// Only ReportObject reports can be saved; any other report returns null without
				// showing a dialog.
				if (report == null) return null;

				using var stream = new MemoryStream();
				report.Save(stream);
				// Rewinds so the upload reads the serialized report from the start.
				stream.Seek(0, SeekOrigin.Begin);

				// Save-as, or a report never stored in the DMS, needs a user-chosen target;
				// otherwise the file behind SourceUrl is overwritten in place.
				if (saveAs || report.SourceUrl == null)
				{
					SaveFileRequest request = new SaveFileRequest
					{
						RootConnection = myconnection.URI.ToString(),
						AllowedExtensions = new[] { ".repx" },
						ParentWindow = myparenwindow
					};
					if (!string.IsNullOrEmpty(this.InitialDirectory))
					{
						request.InitialDirectory = this.InitialDirectory;
					}
					request.InitialFilename = report.DisplayName + ".repx";
					SaveFileResult fileInfo = Helper.MelveVo.SaveFile(request);


					// Cancelling returns the unchanged reportID rather than null.
					if (fileInfo == null || fileInfo.Cancelled)
					{
						return reportID;
					}

					Task<string> task = Task.Run(() =>
					{
						string fileId;
						// Choosing an existing file overwrites it and adopts its link; its DMS
						// name is fetched to refresh DisplayName, and a failure there is swallowed
						// after the upload has finished.
						if (fileInfo.ExistingFileId != null)
						{
							wwStatus.WaitMessage = tr._("Berichtdaten aktualisieren...");
							myconnection.UpdateFile(fileInfo.ExistingFileId, stream);
							report.SourceUrl = fileInfo.ExistingFileLink;
							try
							{
								var dmsfile = myconnection.GetFiles(new string[] { fileInfo.ExistingFileId }).FirstOrDefault();
								if (dmsfile != null)
								{
									report.DisplayName = Path.GetFileNameWithoutExtension(dmsfile.Name);
								}
							}
							catch { }

							fileId = fileInfo.ExistingFileId;
						}
						else
						{
							wwStatus.WaitMessage = tr._("Berichtdaten speichern...");
							fileId = myconnection.CreateFile(fileInfo.ParentDirectoryId, fileInfo.Filename, stream);

							// A new file gets a link built from the returned id, and its display
							// name drops the extension, e.g. "Sales.repx" becomes "Sales".
							report.SourceUrl = DMSLinkHelper.CreateLink(myconnection, fileId);
							report.DisplayName = Path.GetFileNameWithoutExtension(fileInfo.Filename);
						}
						return fileId;
					});

					try
					{
						WaitWindow.Show(wwStatus, task);
					}
					catch (Exception e)
					{
						// A failure thrown by Show is reported to the user instead of being
						// logged, and Save returns null.
						myparenwindow.ShowMessage(
							tr._("Beim Speichern ist ein Fehler aufgetreten:\n{0}", e.Message),
							tr._("Fehler"),
							System.Windows.MessageBoxButton.OK,
							System.Windows.MessageBoxImage.Hand,
							System.Windows.MessageBoxResult.None);
						return default;
					}

					// The DMS file id becomes the report's new ID.
					return task.Result;
				}
				else
				{
					Task<string> task = Task.Run(() =>
					{
						wwStatus.WaitMessage = tr._("Berichtdaten aktualisieren...");
						// An unresolvable SourceUrl makes Save return null; a successful update
						// keeps the original reportID.
						var fileInfo = DMSHelper.GetFileFromDMSLink(myconnection, report.SourceUrl);
						if (fileInfo != null)
						{
							myconnection.UpdateFile(fileInfo.Id, stream);
							return reportID;
						}
						
						return null;
					});
					try
					{
						WaitWindow.Show(wwStatus, task);
					}
					catch (Exception e)
					{
						myparenwindow.ShowMessage(
							tr._("Beim Speichern ist ein Fehler aufgetreten:\n{0}", e.Message),
							tr._("Fehler"),
							System.Windows.MessageBoxButton.OK,
							System.Windows.MessageBoxImage.Hand,
							System.Windows.MessageBoxResult.None);
						return default;
					}

					return task.Result;
				}
			}
			catch (Exception ex)
			{
				// Catches failures outside the wait window, such as serialization or the save
				// dialog; these are logged as well as shown.
				Logging.WriteException(ex);

				myparenwindow.ShowMessage(
						tr._("Beim Speichern ist ein Fehler aufgetreten:\n{0}", ex.Message),
						tr._("Fehler"),
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Hand,
						System.Windows.MessageBoxResult.None);
				return null;
			}
		}
	}
}
