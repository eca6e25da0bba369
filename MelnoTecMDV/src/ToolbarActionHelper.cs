/*
 * Builds the toolbar and ribbon actions for a file-system view from a set of feature flag strings,
 * grouped by ToolbarEntryType. GetToolbarActions walks the flags in a fixed order and appends each
 * action with AddOrInsert, so within a group the list keeps the order of the code. Most actions
 * are obtained through hlp.GetOrCreateToolbarAction with a key, a factory lambda and sometimes a
 * callback that rebuilds CanExecute from the flags of the current call. ToolbarDefaults supplies
 * per-group fallback text and icons. FeaturedWebPresence picks one web presence, rotating across
 * runs through a saved setting.
 */
using TorroNix.FileView.Models;
using TorroNix.Mail;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.SME.GUI.Progress;

namespace TorroNix
{
    /// <summary>
    /// Static, so all state lives in the static fields at the end: a per-thread defaults cache, a
    /// shared featured web presence and the array of available ones.
    /// </summary>
    static class ToolbarActionHelper
    {
        #region Nested Types
        /// <summary>
        /// Explicit values; FeaturedWebPresence saves the member name (Enum.GetName) in settings,
        /// so renaming a member makes an older saved name fail to parse and fall back to the
        /// default rotation start.
        /// </summary>
        public enum WebPresenceService
        {
            Paypal		= 0,
			Facebook    = 1,
			LinkedIn    = 2,
        }
		/// <summary>
		/// Describes one external site; GetToolbarActions uses the Small description and icon name
		/// for the LinkedIn and Facebook entries, and the Large ones for the featured web presence
		/// button and its default values.
		/// </summary>
		public class WebPresence
		{
			public WebPresenceService
                Service { get; set; }
			public string
                Url { get; set; }
			public string
                DescriptionSmall { get; set; }
			public string
                DescriptionLarge { get; set; }
			/// <summary>
			/// IconLarge is loaded as a resource file by Helper.GetResourceFileAsImageSource when
			/// the featured button is built; an empty or null value skips that load and leaves only
			/// the IconName.
			/// </summary>
			public string
                IconSmall { get; set; }
			public string
                IconLarge { get; set; }
			public string
                IconNameSmall { get; set; }
			public string
                IconNameLarge { get; set; }
		}
        #endregion

        #region Static Members
        /// <summary>
        /// Returns the toolbar actions according to the features selected by the user.
        /// <param name="hlp">The underlying FileSystemViewHelper instance.</param>
        /// <param name="sender">The sender.</param>
        /// <param name="windowHandle"></param>
        /// </summary>
        public static Dictionary<ToolbarEntryType, List<IToolbarAction>> GetToolbarActions(HashSet<string> actions,
            FileSystemViewHelper hlp, object sender, IntPtr? windowHandle = null)
        {
            // With no handle every action counts as focused; with a handle the WindowManager is
            // asked on each CanExecute evaluation, not once here, so the result follows focus
            // changes.
            Func<bool> isWindowFocused = () => !windowHandle.HasValue || Singleton<WindowManager, WindowManager>.Instance.IsWindowFocussed(windowHandle.Value);

            // Keyed by group type; each group's list is filled in the order the blocks below run,
            // and groups with no added actions are absent from the result.
            var toolbarActions = new Dictionary<ToolbarEntryType, List<IToolbarAction>>();

            // The whole Directory group (New... plus one entry per shell-new type) is built only
            // when ToolbarDirCreate is not among the flags.
            if (actions.Contains(Constants.ToolbarDirCreate) == false)
            {
                // The second lambda reassigns CanExecute from the actions set and window handle of
                // this call, so an action handed back by GetOrCreateToolbarAction follows the
                // current flags rather than those it was first built with.
                toolbarActions.AddOrInsert(
                    hlp.GetOrCreateToolbarAction(Constants.ToolbarNew,

                    // CREATE ACTION
                    f => new DelegateToolbarAction(tr._("New..."), () =>
                    {
                        BaseItem selectedItem;
                        if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out selectedItem, true))
                        {
                            FileSystemActions.ActionNewFolder(f.FileSystemView.Window, selectedItem, f.FileSystemView);
                        }
                    }, null, null)
                    {
                        // Shown when the Directory group exists but enabled only with
                        // ToolbarCreateFolder or ToolbarNewFile; for example flags
                        // {ToolbarCreateFolder} with a focused window enable it, flags {} leave it
                        // disabled.
                        IsDefault = false,
                        Type = ToolbarEntryType.Directory,
                        IconName = Constants.ICON_NEW,
                        CanExecute = () => isWindowFocused() && (actions.Contains(Constants.ToolbarCreateFolder) || actions.Contains(Constants.ToolbarNewFile))
                    },

                    // UPDATE STATE
                    (a) =>
                    {
                        var delegateToolbarAction = a as DelegateToolbarAction;
                        if (delegateToolbarAction != null)
                        {
                            delegateToolbarAction.CanExecute = () => isWindowFocused() && (actions.Contains(Constants.ToolbarCreateFolder) || actions.Contains(Constants.ToolbarNewFile));
                        }
                    }
                ));

                // The separator is added only when there are shell-new entries, so it always sits
                // between New... and the first entry and never ends the group.
                if (Singleton<ShellNewEntries, ShellNewEntries>.Instance.Entries.Count > 0)
                {
                    toolbarActions.AddOrInsert(
                        hlp.GetOrCreateToolbarAction(Constants.ToolbarSep7,

                            f => new SeparatorAction(ToolbarEntryType.Directory)
                    ));
                }

                // Since C# 5 the foreach variable is a fresh one per iteration, so each closure
                // below sees its own entry rather than the last one.
                foreach (ShellNewEntries.Entry entry in Singleton<ShellNewEntries, ShellNewEntries>.Instance.Entries)
                {
                    // The key is ToolbarCreate followed by the entry's extension, giving one
                    // cached action per extension; two entries with the same extension share one
                    // key.
                    toolbarActions.AddOrInsert(
                            hlp.GetOrCreateToolbarAction(Constants.ToolbarCreate + entry.Extension,

                                // CREATE ACTION
                                f => new DelegateToolbarAction(entry.Name, () =>
                                {
                                    BaseItem selectedItem;
                                    if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out selectedItem, true))
                                    {
                                        FileSystemActions.ActionNewFile(f.FileSystemView, selectedItem, entry, f.FSExtension);
                                    }
                                }, null, null)
                                { IsDefault = false, Type = ToolbarEntryType.Directory, Icon = MainActions.IconWrapper.getSystemIconForExtension(entry.Extension), CanExecute = () => actions.Contains(Constants.ToolbarShellNew) && (actions.Contains(Constants.ToolbarCreateFolder) || actions.Contains(Constants.ToolbarNewFile)) },

                                // UPDATE STATE
                                (a) =>
                                {
                                    var delegateToolbarAction = a as DelegateToolbarAction;
                                    if (delegateToolbarAction != null)
                                    {
                                        // Rebuilt check adds the window focus test to the
                                        // ToolbarShellNew and create-folder/new-file condition.
                                        delegateToolbarAction.CanExecute = () => isWindowFocused() && actions.Contains(Constants.ToolbarShellNew) && (actions.Contains(Constants.ToolbarCreateFolder) || actions.Contains(Constants.ToolbarNewFile));
                                    }
                                }
                            )
                    );
                }
            }

			// Three flags make the button appear, but CanExecute below accepts only ToolbarAdd or
			// ToolbarAddFiles; with flags {ToolbarAddVisible} alone the button is shown and
			// disabled.
			if (actions.Contains(Constants.ToolbarAdd) || actions.Contains(Constants.ToolbarAddFiles) || actions.Contains(Constants.ToolbarAddVisible))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarAddFiles,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Add Files"), () =>
						{
							BaseItem selectedItem;
							if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out selectedItem, true))
							{
								FileSystemActions.ActionAddFile(f.FileSystemView, selectedItem, f.FSExtension);
							}
						}, null, null)
						{
							// IsDefault true marks this as the default entry of the Add group,
							// while Capture below joins the same group with IsDefault false.
							CanExecute = () => isWindowFocused() && (actions.Contains(Constants.ToolbarAdd) || actions.Contains(Constants.ToolbarAddFiles)), Type = ToolbarEntryType.Add, IsDefault = true
						},

						// UPDATE STATE
						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => isWindowFocused() && (actions.Contains(Constants.ToolbarAdd) || actions.Contains(Constants.ToolbarAddFiles));
							}
						}
				));
			}

			// Same visible-versus-enabled split as Add Files: ToolbarScanVisible alone shows
			// Capture disabled.
			if (actions.Contains(Constants.ToolbarScan) || actions.Contains(Constants.ToolbarScanFiles) || actions.Contains(Constants.ToolbarScanVisible))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarScanFiles,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Capture"), () =>
						{
							BaseItem selectedItem;
							if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out selectedItem, true))
							{
								FileSystemActions.ActionScanFile(f.FileSystemView, selectedItem, f.FSExtension);
							}
						}, null, null)
						{
							CanExecute = () => isWindowFocused() && (actions.Contains(Constants.ToolbarScan) || actions.Contains(Constants.ToolbarScanFiles)), Type = ToolbarEntryType.Add, IsDefault = false
						},

						// UPDATE STATE
						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => isWindowFocused() && (actions.Contains(Constants.ToolbarScan) || actions.Contains(Constants.ToolbarScanFiles));
							}
						}
				));
			}

			// Delete and Check In both use ToolbarEntryType.Delete, so Check In lands in the
			// Delete group as its non-default entry.
			if (actions.Contains(Constants.ToolbarDelete))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarDelete,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Delete"), () =>
						{
							List<BaseItem> selectedItems;

							// When the focused element is irrelevant the single selected item is
							// used and wrapped in a one-element list; otherwise the
							// multi-selection is read, and any failed or null selection ends the
							// action without deleting anything.
							if (f.FileSystemView.FocussedElement == ItemVisibility.irrelevant)
							{
								BaseItem baseItem;
								if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out baseItem, true))
								{
									if (baseItem == null) return;
									selectedItems = new List<BaseItem> { baseItem };
								}
								else
								{
									return;
								}
							}
							else if (!FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								return;
							}

							FileSystemActions.ActionDelete(f.FileSystemView.Window, selectedItems);
						}, null, null)
						{
							// CanExecute is the focus delegate itself, with no flag check and no
							// update callback, since the block only runs when ToolbarDelete is
							// present.
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Delete, IsDefault = true
						}
				));
			}

			if (actions.Contains(Constants.ToolbarCheckIn))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarCheckIn,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Check In"), () =>
						{
							List<BaseItem> selectedItems;

							// Same single-or-multiple selection rule as Delete, ending early on a
							// failed or null selection.
							if (f.FileSystemView.FocussedElement == ItemVisibility.irrelevant)
							{
								BaseItem baseItem;
								if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out baseItem, true))
								{
									if (baseItem == null) return;
									selectedItems = new List<BaseItem> { baseItem };
								}
								else
								{
									return;
								}
							}
							else if (!FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								return;
							}

							FileSystemActions.ActionDestroy(f.FileSystemView.Window, selectedItems, null);
						}, null, null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Delete, IsDefault = false
						}
				));
			}

			// Open wins over Edit in two ways: ToolbarDataOpen forces it, and ToolbarOpen or
			// ToolbarOpenDocument count only when the matching Edit flag is absent. Flags
			// {ToolbarOpen, ToolbarEdit} give false, so Edit is chosen below.
			bool showOpen = actions.Contains(Constants.ToolbarDataOpen)
				|| (!actions.Contains(Constants.ToolbarEdit) && actions.Contains(Constants.ToolbarOpen))
				|| (!actions.Contains(Constants.ToolbarEditDocument) && actions.Contains(Constants.ToolbarOpenDocument));

			// Compare, Open and Edit form one chain, so at most one of them is added, in that
			// priority.
			if (actions.Contains(Constants.ToolbarCompare))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarCompare,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Compare"), () =>
						{
							List<BaseItem> selectedItems;
							if (FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								FileSystemActions.ActionCompareFiles(f.FileSystemView.Window, selectedItems);
							}
						}, null, null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Compare, IsDefault = true
						}
				));
			}
			else if (showOpen)
			{
				// The third argument false is passed to ActionOpenFiles unchanged for the whole
				// selection.
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarOpen,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Open"), () =>
						{
							List<BaseItem> selectedItems;
							if (FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								FileSystemActions.ActionOpenFiles(f.FileSystemView.Window, selectedItems, false);
							}
						}, null, null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Open, IsDefault = true
						}
				));
			}
			else if (actions.Contains(Constants.ToolbarEdit) || actions.Contains(Constants.ToolbarEditDocument))
			{
				// Reached only when Compare is absent and showOpen is false; the key is
				// ToolbarEdit even when only ToolbarEditDocument enabled it.
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarEdit,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Edit"), () =>
						{
							List<BaseItem> selectedItems;
							if (FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								FileSystemActions.ActionEditFiles(f.FileSystemView.Window, selectedItems);
							}
						}, null, null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Edit, IsDefault = true
						}
				));
			}

			// The flag tested is ToolbarDataCheckInCancel, while the action's key is
			// ToolbarCheckInCancel.
			if (actions.Contains(Constants.ToolbarDataCheckInCancel))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarCheckInCancel,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Cancel Checkout"), () =>
						{
							List<BaseItem> selectedItems;
							if (FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								FileSystemActions.ActionStopCheckouts(f.FileSystemView.Window, selectedItems);
							}
						}, null, null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.CheckInCancelDelete,
							IsDefault = true
						}
				));
			}

			// Save Version and Archive share the Version group; Save Version is the default entry
			// there.
			if (actions.Contains(Constants.ToolbarDataVersion))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarVersion,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Save Version"), () =>
						{
							List<BaseItem> selectedItems;
							if (FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								FileSystemActions.ActionCreateVersion(f.FileSystemView.Window, selectedItems, f.FSExtension);
							}
						}, null, null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Version, IsDefault = true, IconName = Constants.ICON_FILE_VERSION
						}
				));
			}

			if (actions.Contains(Constants.ToolbarArchive))
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarArchive,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Archive"), () =>
						{
							List<BaseItem> selectedItems;
							if (FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								FileSystemActions.ActionArchiveFiles(f.FileSystemView.Window, selectedItems);
							}
						}, null, null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Version, IsDefault = false, IconName = Constants.ICON_FILE_ARCHIVE
						}
				));
			}

			// Everything from here to the end (mail, help, web presence, configuration, preview
			// and server actions) is built only when ToolbarDirCreate is absent.
			if (actions.Contains(Constants.ToolbarDirCreate) == false)
			{
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarSendMail,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Send Link"), () =>
						{
							List<BaseItem> selectedItems;
							if (FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								// The mail job runs under a progress window that offers no cancel;
								// the selected items are captured before the job starts.
								ProgressWrapper.RunJob(f.FileSystemView.Window, tr._("Waiting for Connection ..."), (a) =>
								{
									BgJobs.MailTo(a, selectedItems);
								}, ProgressWindow.Options.NoCancel);
							}
						}, () => actions.Contains(Constants.ToolbarMail), null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Mail, IsDefault = false
						},

						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => isWindowFocused() && actions.Contains(Constants.ToolbarMail);
							}
						}
				));

				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarSendLink,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Mail Links"), () =>
						{
							List<BaseItem> selectedItems;

							// Same single-or-multiple selection rule as Delete, ending early on a
							// failed or null selection.
							if (f.FileSystemView.FocussedElement == ItemVisibility.irrelevant)
							{
								BaseItem baseItem;
								if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out baseItem, true))
								{
									if (baseItem == null) return;
									selectedItems = new List<BaseItem> { baseItem };
								}
								else
								{
									return;
								}
							}
							else if (!FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								return;
							}

							ProgressWrapper.RunJob(f.FileSystemView.Window, tr._("Waiting for Connection ..."), (a) =>
							{
								// Links are made from the selection with the Outlook
								// default-client check passed in, then handed to the mail job.
								BgJobs.MailLinks(a, MainActions.CreateLinks(selectedItems, false, EMailClientDetection.IsOutlookDefaultMailClient(), true));
							}, ProgressWindow.Options.NoCancel);
						}, () => actions.Contains(Constants.ToolbarLink), null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Mail, IsDefault = false
						},

						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => isWindowFocused() && actions.Contains(Constants.ToolbarLink);
							}
						}
				));

				// Copy Links shares the ToolbarLink flag and the Mail group with Mail Links but
				// writes the links through MainActions.CopyLinks instead of starting a job.
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarCopyLink,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Copy Links"), () =>
						{
							List<BaseItem> selectedItems;

							if (f.FileSystemView.FocussedElement == ItemVisibility.irrelevant)
							{
								BaseItem baseItem;
								if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out baseItem, true))
								{
									if (baseItem == null) return;
									selectedItems = new List<BaseItem> { baseItem };
								}
								else
								{
									return;
								}
							}
							else if (!FileSystemActions.GetSelectedItems(f.FileSystemView, sender, out selectedItems))
							{
								return;
							}

							MainActions.CopyLinks(selectedItems);
						}, () => actions.Contains(Constants.ToolbarLink), null)
						{
							CanExecute = isWindowFocused, Type = ToolbarEntryType.Mail, IsDefault = false
						},

						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => isWindowFocused() && actions.Contains(Constants.ToolbarLink);
							}
						}
				));

				// No CanExecute and no update callback; the third constructor argument reads
				// Program.DocumentationLoaded each time it is evaluated.
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarHelp,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Help"), () => MainActions.ActionOpenDocumentation(f.FileSystemView.Window), () => Program.DocumentationLoaded, null)
						{
							Type = ToolbarEntryType.ConfigEntry,
							IsDefault = false
						}
				));

				// With the available array empty, as it starts, both lookups return null and no
				// social entries or leading separator are added.
				var linkedIn = m_availableWebPresences?.FirstOrDefault(a => a.Service == WebPresenceService.LinkedIn);
				var facebook = m_availableWebPresences?.FirstOrDefault(a => a.Service == WebPresenceService.Facebook);

				if (facebook != null || linkedIn != null)
				{
					// Added directly rather than through GetOrCreateToolbarAction, so each call
					// creates a new separator instance.
					toolbarActions.AddOrInsert(new SeparatorAction(ToolbarEntryType.ConfigEntry));

					if (linkedIn != null)
					{
						// LinkedIn is added before Facebook, fixing their order in the ConfigEntry
						// group.
						toolbarActions.AddOrInsert(
							hlp.GetOrCreateToolbarAction(Constants.ToolbarVisitLinkedIn,
								f => new DelegateToolbarAction(linkedIn.DescriptionSmall, () => MainActions.VisitWebsite(f.FileSystemView.Window, linkedIn.Url), null, null)
								{
									Type = ToolbarEntryType.ConfigEntry,
									IsDefault = false,
									IconName = linkedIn.IconNameSmall
								}
						));
					}

					if (facebook != null)
					{
						toolbarActions.AddOrInsert(
							hlp.GetOrCreateToolbarAction(Constants.ToolbarVisitFacebook,
								f => new DelegateToolbarAction(facebook.DescriptionSmall, () => MainActions.VisitWebsite(f.FileSystemView.Window, facebook.Url), null, null)
								{
									Type = ToolbarEntryType.ConfigEntry,
									IsDefault = false,
									IconName = facebook.IconNameSmall
								}
						));
					}
				}

				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarSep12,

						f => new SeparatorAction(ToolbarEntryType.ConfigEntry)
				));

				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarEventSend,
					f => new DelegateToolbarAction(tr._("Send Logfiles"), () => MainActions.SendLogFiles(f.FileSystemView.Window), null, null)
						{
							Type = ToolbarEntryType.ConfigEntry,
							IsDefault = false,
						}
				));

				// Another uncached separator separating Send Logfiles from the update and web
				// presence entries that follow.
				toolbarActions.AddOrInsert(new SeparatorAction(ToolbarEntryType.ConfigEntry));

				if (actions.Contains(Constants.ToolbarUpdate))
				{
					toolbarActions.AddOrInsert(
						hlp.GetOrCreateToolbarAction(Constants.ToolbarUpdate,

							// CREATE ACTION
							f => new DelegateToolbarAction(tr._("Update Information"), () =>
							{
								// The DMS window for the view's window id is fetched or started;
								// the update information is shown only when that window is a
								// ParentWindowEx.
								var parentWindow = Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow(f.FileSystemView.Window.Id).Window as ParentWindowEx;
								if (parentWindow != null)
								{
									Singleton<UpdateHandling, UpdateHandling>.Instance.ShowUpdateInformation(parentWindow);
								}
							}, null, null)
							{
								Type = ToolbarEntryType.Update,
								IsDefault = false,
								IconName = Constants.ICON_UPDATE
							}
					));
				}

				// Reading FeaturedWebPresence here may pick the featured site and write it to
				// settings the first time it is evaluated.
				if (actions.Contains(Constants.ToolbarWebPresence) && FeaturedWebPresence != null)
				{
					IToolbarAction webPresenceAction = hlp.GetOrCreateToolbarAction(Constants.ToolbarWebPresence,

						// CREATE ACTION
						f => new DelegateToolbarAction(FeaturedWebPresence.DescriptionLarge, () => MainActions.GotoWebPresence(f.FileSystemView.Window, FeaturedWebPresence), null, null)
						{
							Type = ToolbarEntryType.WebPresence,
							IsDefault = false,
							IconName = FeaturedWebPresence.IconNameLarge
						}
					);

					// The large icon is set after the action is obtained, on every call, so a
					// reused action gets its icon again from the resource file.
					var delegateToolbarAction = webPresenceAction as DelegateToolbarAction;
					if (delegateToolbarAction != null && !string.IsNullOrEmpty(FeaturedWebPresence.IconLarge))
					{
						delegateToolbarAction.ToolbarIcon = Helper.GetResourceFileAsImageSource(FeaturedWebPresence.IconLarge, null);
					}
					toolbarActions.AddOrInsert(webPresenceAction);
				}

				// The preview check uses hlp's view for this call, and the menu lambdas capture
				// that view, not the factory's argument.
				IFileSystemView view = hlp.FileSystemView;
				var previewView = view as IFileSystemPreviewView;

				// The preview group is added only when the view implements IFileSystemPreviewView
				// and reports a preview as available.
				if (previewView != null && previewView.PreviewAvailable)
				{
					toolbarActions.AddOrInsert(
							hlp.GetOrCreateToolbarAction(Constants.ToolbarPreviewGroup,

								// CREATE ACTION
								f => new DelegateToolbarAction(tr._("Preview"), null, null, null)
								{
									Type = ToolbarEntryType.ConfigInfo,
									IsDefault = false,
									ChildActions = new[]
										{
											new DelegateMenuAction(tr._("Bottom"), () => previewView.PreviewWindowMode = FileView.PreviewMode.Vertical, () => true, () => previewView.PreviewWindowMode == FileView.PreviewMode.Vertical){IconName = Constants.ICON_PREVIEW_BOTTOM},
											new DelegateMenuAction(tr._("Right"), () => previewView.PreviewWindowMode = FileView.PreviewMode.Horizontal, () => true, () => previewView.PreviewWindowMode == FileView.PreviewMode.Horizontal){IconName = Constants.ICON_PREVIEW_RIGHT},
											new DelegateMenuAction(tr._("Hide"), () => previewView.PreviewWindowMode = FileView.PreviewMode.None, () => true, () => previewView.PreviewWindowMode == FileView.PreviewMode.None){IconName = Constants.ICON_PREVIEW_HIDE}
										}
								}
						));
				}

				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarAbout,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("About"), () => MainActions.ShowAboutBox(f.FileSystemView.Window), null, null)
						{
							Type = ToolbarEntryType.ConfigEntry,
							IsDefault = false,
							IconName = Constants.ICON_ABOUT
						}
				));

				// Cloud, Connection and Account enable from their own flags only, without the
				// window focus test used by most other actions.
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarCloud,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Cloud/DDI Server"), () =>
						{
							FileSystemActions.AddCloud(f.FileSystemView);
						}, () => actions.Contains(Constants.ToolbarAddCloud), null)
						{
							Type = ToolbarEntryType.Server, IsDefault = false, IconName = Constants.ICON_CLOUD
						},

						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => actions.Contains(Constants.ToolbarAddCloud);
							}
						}
				));

				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarServer,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Connection"), () =>
						{
							FileSystemActions.AddServer(f.FileSystemView);
						}, () => actions.Contains(Constants.ToolbarAddServer), null)
						{
							Type = ToolbarEntryType.Server, IsDefault = false, IconName = Constants.ICON_SERVER
						},

						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => actions.Contains(Constants.ToolbarAddServer);
							}
						}
				));

				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarPAC,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Account"), () =>
						{
							FileSystemActions.AddPAC(f.FileSystemView);
						}, () => actions.Contains(Constants.ToolbarAddPAC), null)
						{
							Type = ToolbarEntryType.Server, IsDefault = false, IconName = Constants.ICON_PAC
						},

						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute = () => actions.Contains(Constants.ToolbarAddPAC);
							}
						}
				));

				// Ends the server group's add actions; the optional Log Off, Close Connection and
				// the Disconnect action follow it.
				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarSep11,

						f => new SeparatorAction(ToolbarEntryType.Server)
				));

				// Log Off and Close Connection run the same disconnect on the selected item's
				// connection; they differ only in flag, key and caption.
				if (actions.Contains(Constants.ToolbarServerLogoff))
				{
					toolbarActions.AddOrInsert(
						hlp.GetOrCreateToolbarAction(Constants.ToolbarServerLogoff,

							// CREATE ACTION
							f => new DelegateToolbarAction(tr._("Log Off"), () =>
							{
								BaseItem selectedItem;
								if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out selectedItem, true))
								{
									MainActions.DisconnectConnection(f.FileSystemView.Window, selectedItem.Connection);
								}
							}, null, null)
							{
								Type = ToolbarEntryType.Server,
								IsDefault = false
							}
					));
				}

				if (actions.Contains(Constants.ToolbarServerClose))
				{
					toolbarActions.AddOrInsert(
						hlp.GetOrCreateToolbarAction(Constants.ToolbarCloseConnection,

							// CREATE ACTION
							f => new DelegateToolbarAction(tr._("Close Connection"), () =>
							{
								BaseItem selectedItem;
								if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out selectedItem, true))
								{
									MainActions.DisconnectConnection(f.FileSystemView.Window, selectedItem.Connection);
								}
							}, null, null)
							{
								Type = ToolbarEntryType.Server,
								IsDefault = false
							}
					));
				}

				toolbarActions.AddOrInsert(
					hlp.GetOrCreateToolbarAction(Constants.ToolbarServerDisconnect,

						// CREATE ACTION
						f => new DelegateToolbarAction(tr._("Disconnect"), () =>
						{
							BaseItem selectedItem;
							if (FileSystemActions.GetSelectedItem(f.FileSystemView, sender, out selectedItem, true))
							{
								// The connection is removed from ConnectionManager only when the
								// disconnect reports success; a false return leaves it registered.
								if (MainActions.DisconnectConnection(f.FileSystemView.Window, selectedItem.Connection))
								{
									ConnectionManager.RemoveConnection(selectedItem.Connection, false);
								}
							}
						}, () => actions.Contains(Constants.ToolbarConnectionDisconnect), null)
						{
							Type = ToolbarEntryType.Server,
							IsDefault = false
						},

						(a) =>
						{
							var delegateToolbarAction = a as DelegateToolbarAction;
							if (delegateToolbarAction != null)
							{
								delegateToolbarAction.CanExecute =
									() => actions.Contains(Constants.ToolbarConnectionDisconnect);
							}
						}
				));
			}

			// When ToolbarDirCreate is present, only groups from the Add through Archive blocks
			// can appear in the result.
			return toolbarActions;
		}



        /// <summary>
        /// Groups actions by their Type (or the slot given), creating the list on first use. Adding
        /// the same action twice stores it twice.
        /// </summary>
        public static void AddOrInsert(this Dictionary<ToolbarEntryType, List<IToolbarAction>> dict, IToolbarAction action, ToolbarEntryType? slot = null)
        {
            // An explicit slot overrides the action's own type; with slot null and an action of
            // Type Mail the action is appended to the Mail list.
            var type = slot ?? action.Type;
            if (!dict.ContainsKey(type))
            {
                dict[type] = new List<IToolbarAction>();
            }
            dict[type].Add(action);
        }
        #endregion


        #region Members

        /// <summary>
        /// Gets the default values for toolbar/ribbon items
        /// </summary>
        public static Dictionary<ToolbarEntryType, ToolbarActionDefaulValues> ToolbarDefaults
        {
            get
            {
                // Built lazily once per thread, because the field is ThreadStatic; the texts are
                // translated when built, so a later language change is not seen by a thread that
                // already built them.
                if (m_defaultValues == null)
                {
                    m_defaultValues = new Dictionary<ToolbarEntryType, ToolbarActionDefaulValues>();
                    m_defaultValues[ToolbarEntryType.Add] = new ToolbarActionDefaulValues { Text = tr._("Add Files"), IconName = Constants.ICON_FILE_ADD };
                    m_defaultValues[ToolbarEntryType.Compare] = new ToolbarActionDefaulValues { Text = tr._("Compare"), IconName = Constants.ICON_FILE_COMPARE };
                    m_defaultValues[ToolbarEntryType.Version] = new ToolbarActionDefaulValues { Text = tr._("Save Version"), IconName = Constants.ICON_FILE_VERSION };
                    m_defaultValues[ToolbarEntryType.Delete] = new ToolbarActionDefaulValues { Text = tr._("Delete"), IconName = Constants.ICON_DELETE };
                    m_defaultValues[ToolbarEntryType.Edit] = new ToolbarActionDefaulValues { Text = tr._("Edit"), IconName = Constants.ICON_FILE_EDIT };
                    m_defaultValues[ToolbarEntryType.Directory] = new ToolbarActionDefaulValues { Text = tr._("New..."), IconName = Constants.ICON_DIRECTORY_NEW };
                    m_defaultValues[ToolbarEntryType.Open] = new ToolbarActionDefaulValues { Text = tr._("Open"), IconName = Constants.ICON_OPEN_FILE };
                    m_defaultValues[ToolbarEntryType.Mail] = new ToolbarActionDefaulValues { Text = tr._("Send Link"), IconName = Constants.ICON_MAIL };
                    m_defaultValues[ToolbarEntryType.CheckInCancelDelete] = new ToolbarActionDefaulValues { Text = tr._("Cancel Checkout"), IconName = Constants.ICON_CHECK_IN_CANCEL };
                    m_defaultValues[ToolbarEntryType.ConfigEntry] = new ToolbarActionDefaulValues { Text = tr._("MelveVo Configuration"), IconName = Constants.ICON_CONFIGURATION };
                    m_defaultValues[ToolbarEntryType.Server] = new ToolbarActionDefaulValues { Text = tr._("Connection"), IconName = Constants.ICON_ADDSERVER };
                    m_defaultValues[ToolbarEntryType.ConfigInfo] = new ToolbarActionDefaulValues { Text = tr._("Info"), IconName = Constants.ICON_INFO };
                    m_defaultValues[ToolbarEntryType.Update] = new ToolbarActionDefaulValues { Text = tr._("Update Information"), IconName = Constants.ICON_UPDATE };
                    // The WebPresence default exists only if a featured presence is known when the
                    // dictionary is built; it is not added later on that thread.
                    if (FeaturedWebPresence != null)
                    {
                        m_defaultValues[ToolbarEntryType.WebPresence] = new ToolbarActionDefaulValues { Text = FeaturedWebPresence.DescriptionLarge, IconName = FeaturedWebPresence.IconNameLarge };
                    }
                }
                return m_defaultValues;
            }
        }


		/// <summary>
		///	Gets the currently visible (featured) site to goto 
		/// </summary>
        public static WebPresence FeaturedWebPresence
        {
            get
            {
                // A null result is not cached: with no available presences each access repeats the
                // check and still returns null.
                if (m_featuredWebPresence == null)
                {
					if (m_availableWebPresences?.Length > 0)
					{
						// A single available presence is used without reading or writing settings,
						// so the rotation below does not advance.
						if (m_availableWebPresences.Length == 1)
						{
                            m_featuredWebPresence = m_availableWebPresences.FirstOrDefault();
						}
						else
						{
                            // Starting choice is the default service's entry or, if absent, the
                            // first available one.
                            var item = m_availableWebPresences.FirstOrDefault(a => a.Service == m_defaultWebPresenceService) ?? m_availableWebPresences.FirstOrDefault();
							var lastFeaturedString = Properties.Settings.Default.LastFeaturedWebPresence;

							WebPresenceService lastFeauturedService;
							// Enum.TryParse also accepts numeric text: "1" gives Facebook, while
							// an undefined number such as "7" parses and reaches the default case
							// of the rotation, yielding Paypal.
							if (!string.IsNullOrEmpty(lastFeaturedString) && Enum.TryParse(lastFeaturedString, out lastFeauturedService))
							{
								var featuredService = GetNextFeaturedWebPresenceService(lastFeauturedService);
								// If the next service in the rotation is not available the
								// starting choice is kept. Saved "Facebook" with {Paypal,
								// LinkedIn} available gives LinkedIn; saved "Facebook" with
								// {Paypal, Facebook} available gives Paypal.
								item = m_availableWebPresences.FirstOrDefault(a => a.Service == featuredService) ?? item;
							}
							m_featuredWebPresence = item;

							// Saving the chosen name makes the next process run, starting with an
							// empty cache, advance the rotation by one step.
							if (item != null)
								{
									Properties.Settings.Default.LastFeaturedWebPresence = Enum.GetName(typeof(WebPresenceService), item.Service);
									Properties.Settings.Default.Save();
								}
						}
					}
                }
                return m_featuredWebPresence;
            }
        }

	    static WebPresenceService GetNextFeaturedWebPresenceService(WebPresenceService lastFeaturedService)
		{
            // Fixed cycle Paypal, Facebook, LinkedIn and back to Paypal; any other value returns
            // the default service.
            switch (lastFeaturedService)
            {
                case WebPresenceService.Paypal:
                    return WebPresenceService.Facebook;
                case WebPresenceService.Facebook:
                    return WebPresenceService.LinkedIn;
                case WebPresenceService.LinkedIn:
                    return WebPresenceService.Paypal;
                default:
                    return m_defaultWebPresenceService;
            }
		}

		/// <summary>
		/// Starting point of the rotation and the fallback for unknown saved values.
		/// </summary>
		static readonly WebPresenceService m_defaultWebPresenceService = ToolbarActionHelper.WebPresenceService.Paypal;
        /// <summary>
        /// ThreadStatic gives each thread its own cache; the null initializer matches the default
        /// value every thread starts with.
        /// </summary>
        [ThreadStatic]
        static Dictionary<ToolbarEntryType, ToolbarActionDefaulValues> m_defaultValues = null;
		/// <summary>
		/// Starts as an empty array, which keeps FeaturedWebPresence null and suppresses the
		/// LinkedIn and Facebook entries until it holds items.
		/// </summary>
		static WebPresence[] m_availableWebPresences = new WebPresence[0];
		/// <summary>
		/// Not ThreadStatic, so once chosen the featured presence is shared by all threads for the
		/// rest of the process.
		/// </summary>
		static WebPresence m_featuredWebPresence;

        #endregion
    }
}
