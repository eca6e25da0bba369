/*
 * Base for attachment providers that turns the Attachments list into toolbar items and implements
 * the bulk open and save commands behind them. Items builds new button objects on every read and
 * binds each command parameter to the element named ContainerControl, so the commands receive the
 * hosting parent window. OpenAll is all-or-nothing: it checks every attachment before opening any.
 * SaveAll moves to the window's thread, then shows a file dialog for one attachment or a folder
 * dialog otherwise, renaming on name clashes through RecalculateNameOfExistingElements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Input;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using Binding = System.Windows.Data.Binding;

namespace MelnoTec.DMS.ClientPlugin.Preview;

    public abstract class FileAttachmentProviderBase : IFileAttachmentProvider
    {
        public FileAttachmentProviderBase()
        {
            // The commands are created once here, so Items hands out the same command instances
            // each time it is rebuilt.
            OpenAllCommand = new DelegateCommand<IParentWindow>(OpenAll);
            SaveAllCommand = new DelegateCommand<IParentWindow>(SaveAll);
        }

        /// <summary>
        /// Subclasses fill or replace this list; Items, OpenAll and SaveAll all read it at call
        /// time, so changes show up on the next read.
        /// </summary>
        public List<IFileAttachment> Attachments { get; protected set; } = new List<IFileAttachment>();

        public ICommand<IParentWindow> OpenAllCommand { get; }

        public ICommand<IParentWindow> SaveAllCommand { get; }

        public List<BarItem> Items
        {
            get
            {
                List<BarItem> items = new List<BarItem>();
                // One button per attachment, in list order, each invoking that attachment's own
                // open command.
                items.AddRange(Attachments.Select(s =>
                {
                    BarButtonItem item = new BarButtonItem()
                    {
                        Glyph = s.FileIcon,
                        GlyphSize = GlyphSize.Small,
                        Content = s.Name,
                        Command = s.OpenCommand
                    };
                    item.SetBinding(BarItem.CommandParameterProperty, new Binding(string.Empty)
                    {
                        ElementName = nameof(ContainerControl)
                    });
                    return item;
                }).ToList());
                items.Add(new BarItemSeparator());
                // Open-all only appears with two or more attachments; save-all is always added,
                // even when the list is empty.
                if (Attachments.Count > 1)
                {
                    BarButtonItem barItemOpenALL = new BarButtonItem()
                    {
                        Content = MelnoTec.Common.Translator._("All files open"),
                        Command = OpenAllCommand
                    };
                    barItemOpenALL.SetBinding(BarItem.CommandParameterProperty, new Binding(string.Empty)
                    {
                        ElementName = nameof(ContainerControl)
                    });
                    items.Add(barItemOpenALL);
                }
                BarButtonItem barItemSaveAll = new BarButtonItem()
                {
                    Content = MelnoTec.Common.Translator._("All files save"),
                    Command = SaveAllCommand
                };
                barItemSaveAll.SetBinding(BarItem.CommandParameterProperty, new Binding(string.Empty)
                {
                    ElementName = nameof(ContainerControl)
                });
                items.Add(barItemSaveAll);
                return items;
            }
        }

        /// <summary>
        /// Returns false when the list is null; an empty list counts as valid because All is true
        /// for no elements.
        /// </summary>
        private bool AreAllAttachmentsValid()
        {
            List<IFileAttachment> attachments = Attachments;
            if (attachments == null)
            {
                return false;
            }
            return attachments.All(s => s.HasVerbs());
        }

        private void OpenAll(IParentWindow container)
        {
            // Nothing is opened when any attachment lacks verbs; the message names only the first
            // such attachment.
            if (!AreAllAttachmentsValid())
            {
                IFileAttachment firstInvalid = Attachments.FirstOrDefault(s => !s.HasVerbs());
                string message = MelnoTec.Common.Translator._("Attachment type [b]{0}[/b] is not assosiate with any application. Please, save it to file system and use associated application for open it.", firstInvalid?.Name ?? string.Empty);
                MelnoTec.Common.WPF.Message.ErrorBox(null, message);
                return;
            }
            foreach (IFileAttachment attachment in Attachments)
            {
                attachment.OpenCommand.Execute(container);
            }
        }

        private void SaveAll(IParentWindow container)
        {
            try
            {
                // When called off the window's thread, this re-enters itself through Invoke so the
                // dialogs run on the UI thread; a null container skips the check.
                if (container?.InvokeRequired ?? false)
                {
                    container.Invoke(new Action(() => SaveAll(container)));
                }
                else
                {
                    // Exactly one attachment gets a file dialog; any other count, including zero,
                    // gets a folder dialog, and with zero nothing is copied.
                    if (Attachments.Count == 1)
                    {
                        IFileAttachment attachment = Attachments.FirstOrDefault();
                        using (SaveFileDialog dlg = new SaveFileDialog
                        {
                            CheckPathExists = true,
                            AddExtension = true,
                            FileName = Path.GetFileName(attachment.Name),
                            Filter = MelnoTec.Common.Translator._("All Files") + "|*.*"
                        })
                        {
                            if (dlg.ShowDialog(container) == DialogResult.OK)
                            {
                                attachment.CopyToPath(dlg.FileName);
                            }
                        }
                    }
                    else
                    {
                        using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                        {
                            if (dlg.ShowDialog(container) == DialogResult.OK)
                            {
                                string selectedFolder = dlg.SelectedPath;
                                foreach (IFileAttachment attachment in Attachments)
                                {
                                    // Only the file-name part of Name is kept, so any directory
                                    // part in an attachment name is dropped.
                                    string attachmentContainerPath = MelnoTec.Common.UtilityFunctions.PathFileCombine(selectedFolder,Path.GetFileName(attachment.Name));
                                    if (System.IO.File.Exists(attachmentContainerPath))
                                    {
                                        attachmentContainerPath = RecalculateNameOfExistingElements(attachmentContainerPath);
                                    }
                                    attachment.CopyToPath(attachmentContainerPath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one partway through a multi-file save, ends the save, and
                // files already copied stay. The message uses singular or plural wording by
                // attachment count.
                MelnoTec.Common.Logging.WriteException(e);
                MelnoTec.Common.WPF.Message.ErrorBox(null, MelnoTec.Common.Translator.P_("Can't save attachment", "Can't save attachments", Attachments?.Count ?? 0));
            }
        }

        /// <summary>
        /// Finds a free name of the form name(n).ext in the same folder. Example: report.pdf
        /// clashes and has no counter suffix, so report(2).pdf is tried first. If report(3).pdf
        /// clashes, the suffix is parsed, the base becomes report, and counting starts at 3, so
        /// report(4).pdf is the first free candidate when report(3).pdf exists.
        /// </summary>
        private string RecalculateNameOfExistingElements(string fileName)
        {
            string directoryName = Path.GetDirectoryName(fileName);
            string shortFileName = Path.GetFileNameWithoutExtension(fileName);
            string fileExtention = Path.GetExtension(fileName);
            int counter = 2;
            //[name](1)
            Regex regex = new Regex(@"^(?<ShortFileName>.*)(\((?<Counter>\d+)\))$");
            Match match = regex.Match(shortFileName);
            if (match.Success)
            {
                counter = Convert.ToInt32(match.Groups["Counter"].Value);
                shortFileName = match.Groups["ShortFileName"].Value;
            }
            // The directory is listed once, so files created during the loop are not seen, and
            // names compare case-insensitively. The loop ends at the first name absent from this
            // snapshot.
            var existFileNames = Directory.GetFiles(directoryName);
            while (true)
            {
                string newFilename = shortFileName + "(" + counter.ToString() + ")" + fileExtention;
                if (!existFileNames.Any(s => Path.GetFileName(s).Equals(newFilename, StringComparison.OrdinalIgnoreCase)))
                {
                    return MelnoTec.Common.UtilityFunctions.PathFileCombine(directoryName, newFilename);
                }
                counter++;
            }
        }
    }
