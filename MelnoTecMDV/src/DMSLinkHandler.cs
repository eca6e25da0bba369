using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;

using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

using TorroNix.SystemItems;
using TorroNix.FileView.Models;
using MelnoTec.Common.Expression;
using TorroNix.Dashboard;

namespace TorroNix
{
	/// <summary>
	/// Handles links whose handle name is "melvevo": resolves the item, optional version and
	/// attachment, checks the view right, shows it in the file browser and opens or edits it.
	/// </summary>
	class DMSLinkHandler : ILinkHandler
	{
		#region === Funktionen und Eigenschaften ===

		private FileSystemViewModel fw;
		private readonly SystemConnection connection;

		public DMSLinkHandler(SystemConnection connection, FileSystemViewModel fw)
		{
			this.fw = fw;
			this.connection = connection;
		}

		public SystemConnection Connection
		{
			get
			{
				return connection;
			}
		}
		public bool CanProcessLink(string handleName)
		{
			// The comparison ignores case, so "MelveVo" and "MELVEVO" are accepted as well.
			return handleName.ToLower() == "melvevo";
		}

		public string GetItemId(string query)
		{
			//Sollte nicht verwendet werden. Links werden von anderen Plugins unverändert gespeichert.
			NameValueCollection args = HttpUtility.ParseQueryString(query);
			string id = args["itemId"];
			if (string.IsNullOrEmpty(id))
				return null;
			string version = args["version"];
			// A version is appended after a '§' separator, e.g. itemId "A1" and version "3" give
			// "A1§3"; without a version only the bare id is returned.
			if (!string.IsNullOrEmpty(version))
				id += '§' + version;
			return id;
		}

		public void ProcessLink(string query, LinkOpenType type, IParentWindow pwin, LinkFlags flags)
		{
			// Calls from another thread are re-dispatched to the window's thread, because the
			// browser navigation and message boxes below need it.
			if (pwin.InvokeRequired)
				pwin.Invoke(new Action(() => ProcessLink(query, type, pwin, flags)));
			else
				try
				{
					NameValueCollection args = HttpUtility.ParseQueryString(query);
					string itemId = args["itemId"];
					if (string.IsNullOrEmpty(itemId))
						throw new Exception(tr._("Link enthält keine Knoten-ID"));

					string version = null;
					string srch = null;
					// The itemId may itself carry "id?version&attachment", e.g. "A1?3&pdf" gives
					// id "A1", version "3", attachment "pdf"; with only "id?version" no attachment
					// is searched, and without '?' the separate version argument is used.
					string[] arr = itemId.Split('?');
					if (arr != null && arr.Length > 1)
					{
						itemId = arr[0];
						string[] arr2 = arr[1]?.Split('&');
						if (arr2 != null && arr2.Length > 1)
						{
							version = arr2[0];
							srch = arr2[1];
						}
						else
							version = arr[1];
					}
					else
						version = args["version"];

					//Ziel-Element und ggf. -Version ermitteln
					BaseItem item = Connection.GetItem(itemId);

					if (item == null)
						throw new Exception(tr._("Das Element wurde nicht gefunden"));

					// A version of zero means the current item, so only non-zero versions of files
					// are looked up; other item types ignore the version.
					if (!string.IsNullOrEmpty(version) && item is FileItem && !new CKVersion(version).IsZero)
					{
						VersionInfo vinfo = Connection.GetVersion(itemId, version);
						if (vinfo == null)
							throw new Exception(tr._("Die Version wurde nicht gefunden"));

						item = new VersionItem(Connection, vinfo, item);
					}

					//Ggf. nach bestimmten Anlage suchen
					if (!string.IsNullOrEmpty(srch) || flags.HasFlag(LinkFlags.AcceptFileAttachments))
					{
						//Anlagen sammeln
						List<FileAttachmentItemBase> attachments = new List<FileAttachmentItemBase>();

						FileItem file = item as FileItem;
						// The file info is loaded first because the attachment list below can
						// depend on it.
						if (file != null && !file.HasInfo)
							file.UpdateInfo();

						if (item.PdfAttachment != null)
							attachments.Add(item.PdfAttachment);

						if (item.AdditionalAttachments != null)
							attachments.AddRange(item.AdditionalAttachments.Where(a => a != null));

						if (!string.IsNullOrEmpty(srch))
						{
							//Gesuchte Anlage finden. Falls nicht vorhanden, nur normal öffnen.
							var attach = attachments.FirstOrDefault(a => string.Equals(srch, a?.LinkIdentifier, StringComparison.OrdinalIgnoreCase));

							if (attach != null)
								//Ziel im Anhang suchen
								item = attach;
							else
							{
								Logging.WriteError("DMSLinkHandler: Der angeforderte Anhang '" + srch + "' in '" + item.Id + "' konnte nicht gefunden werden!");
								// When the requested attachment is missing the link still resolves
								// to the item, but it is only shown and not opened.
								type = LinkOpenType.Normal;
							}
						}
						else if (flags.HasFlag(LinkFlags.AcceptFileAttachments))
						{
							//Ziel-Element ist unzureichend, z.B. Verknüpfung zu E-Mail, wobei nur Anhänge akzeptiert werden
							if (string.IsNullOrEmpty(item.Name) || Path.GetExtension(item.Name)?.ToLower() != ".msg")
							{
								//Es kann ein fehlender Anhang sein, Hauptanhang bevorzugen
								string[] tags = { TicketManager.TAG_ATTACHMENT_RESPONSE, TicketManager.TAG_ATTACHMENT_REQUEST };
								foreach (string tag in tags)
								{
									var attach = attachments.FirstOrDefault(a => string.Equals(tag, a?.LinkIdentifier, StringComparison.OrdinalIgnoreCase));
									if (attach != null)
									{
										item = attach;
										break;
									}
								}
							}
						}
					}

					//Nur Aktionen können geöffnet oder zur Auswahl gebracht werden
					if (!(item is IActionItem))
						throw new Exception(tr._("In MelveVo kann keine Aktion mit diesem Link ausgeführt werden."));

					bool noFocus = UtilityFunctions.ToBool(args["noFocus"]);

					IActionItem actionItem = (IActionItem)item;
					GotoPath gotoPath = actionItem.GotoPath;
					ICredentialItem credItem = null;

					// The credentials sit on the containing folder, so the walk goes up one level
					// per wrapper: a version sits below its file, and an attachment below its
					// file or version.
					if (item is FolderItem)
						credItem = item as ICredentialItem;
					else if (item is VersionItem)
						credItem = item.Parent?.Parent as ICredentialItem;
					else if (item is FileAttachmentItemBase)
						credItem = (item.Parent is VersionItem ? item.Parent?.Parent?.Parent : item.Parent?.Parent) as ICredentialItem;
					else
						credItem = item.Parent as ICredentialItem;

					// Without a credential item nothing is checked and processing continues.
					if (credItem != null && !credItem.Credentials.Contains(Credential.CanView))
						throw new Exception(tr._("Der Server hat keine ausreichende Berechtigung, dieses Element aufzurufen."));

					// Without LeaveSearch the target is always shown in the browser, and a DMS
					// window is started when this handler has no view of its own.
					if (!flags.HasFlag(LinkFlags.LeaveSearch))
					{
						//Browse-View öffnen und Ziel anzeigen
						var view = this.fw;
						if (view == null)
							view = Singleton<WindowManager>.Instance.GetOrStartDMSWindow();
						view.Window?.Activate();
						view.GotoPath(gotoPath);
					}

					if (type != LinkOpenType.Normal)
					{
						//Element öffnen oder zur Bearbeitung schicken
                        HashSet<string> verbs = ShellExecuteVerbs.GetVerbsForFile(actionItem.FileName);
						// Editing is chosen only when the item allows it, the shell offers an edit
						// verb, opening is not requested or preferred, and focus is allowed.
						bool preferOpen = type == LinkOpenType.Read || Helper.PreferOpen(actionItem.FileName);
						bool edit = actionItem.CanEdit;
						edit &= verbs.Contains("edit") || verbs.Contains("editnc");
						edit &= !preferOpen;
						edit &= !noFocus;

						if (item is FileItem)
						{
							//Element wird möglicherweise bearbeitet, prüfen
							var extItem = (FileItem)item;
							if (!extItem.HasInfo)
								extItem.UpdateInfo();

							// If the shell could edit but controlled editing is not possible, the
							// user is asked to confirm when the file is in any state other than
							// none, archived or expired; any answer but Yes aborts.
							if (!actionItem.CanEdit && !preferOpen)
							{
								//Kontrolliertes Edit nicht möglich, was passiert?
								if (verbs.Contains("edit") || verbs.Contains("editnc"))
								{
									//Wird möglicherweise bereits bearbeitet, Nachfrage
									if (extItem.State != FileState.None &&
										extItem.State != FileState.Archived &&
										extItem.State != FileState.Expired &&
										Message.Question(pwin, tr._("Die Verknüpfung erfordert ein Bearbeiten der Datei '{0}'. Bitte prüfen Sie, ob die Datei von einem anderen Benutzer bearbeitet wird.", extItem.Name)) != MessageBoxResult.Yes)
										return;
								}
							}
						}

						if (edit)
							//Bearbeiten möglich, auch wenn direktes Öffnen möglich wäre
							CheckoutManager.EditItem(pwin, item, false);
						else if (actionItem.CanOpen)
							//Öffnen
							MelnoTec.SME.GUI.Progress.ProgressWrapper.RunBackgroundJob(Helper.GetProgress(pwin), pwin, a => BgJobs.OpenFile(a, item, false));
					}
				}
				catch (Exception ex)
				{
					// Every failure, including the missing id, item or right, is logged and shown
					// to the user instead of being thrown to the caller.
					Logging.WriteException(ex);
					pwin.ShowMessage(ex.Message, tr._("DMS: Fehler bei Link-Verarbeitung"), MessageBoxButton.OK, MessageBoxImage.Error);
				}
		}

		#endregion
	}
}
