/*
 * A view-model for one mail attachment whose content is written to disk through the
 * caller-supplied WriteTo delegate. Open writes the attachment into a DMS subfolder of the temp
 * directory under a name that does not collide with an existing file, then launches it through the
 * shell. SaveAs writes it to a path chosen in a save dialog. Both commands can run only while
 * WriteTo is set. Files with an extension from the executable list ask for confirmation before
 * launch, and if no usable shell verb is found the file opens in Notepad.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.Common.GUI.PreviewManager.Common;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using Microsoft.Win32;
using MimeKit.Utils;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models;

	internal class MailAttachment : ViewModelBase
	{
		public MailAttachment(string name)
		{
			Name = name;
			IsLast = false;
		}

		public string Name
		{
			get => GetProperty<string>(() => Name);
			set => SetProperty<string>(() => Name, value);
		}

		public bool IsLast
		{
			get => GetProperty(() => IsLast);
			set => SetProperty(() => IsLast, value);
		}

		/// <summary>
		/// Receives a destination path and writes the attachment content there; while it is null,
		/// HasData disables both commands.
		/// </summary>
		public Action<string> WriteTo { get; set; }

		public ICommand OpenCommand { get { return new DelegateCommand(Open, HasData); } }

		public ICommand SaveAsCommand { get { return new DelegateCommand(SaveAs, HasData); } }

		private bool HasData()
		{
			return WriteTo != null;
		}

		private void Open()
		{
			string fileName = null;
            try
            {
                // GetTempFileName keeps the file inside the DMS temp folder, and CheckFileName
                // avoids overwriting a file that is already there.
                fileName = CheckFileName(GetTempFileName(Name));             
                if(!Directory.Exists(Path.GetDirectoryName(fileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                }
                WriteTo(fileName);
                ProcessStartInfo startInfo = GetOpenDocumentInfo(fileName);
                if (startInfo != null)
                {
                    new Process
                    {
                        StartInfo = startInfo
                    }.Start();
                }
            }
            catch (Exception e)
            {
                // Any failure in building the name, writing the file or starting the process ends
                // up in this error box.
                Message.ErrorBox(null, MelnoTec.Common.Translator._("Can't open [b]{0}[/b] attachment.\nDetails: [i]{1}[/i]", Name, e.Unwrap().Message));
            }
            finally
            {
                // The path is passed on even when writing or launching failed, as long as a name
                // was produced.
                if(!string.IsNullOrEmpty(fileName))
                {
                    PreviewPlugin.MelveVoHelper?.AddTempFile(fileName);
                }
            }
        }

        private static string GetTempFileName(string name)
        {
            string directory = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "DMS"));
            // Path.GetFileName drops any directory part, so "..\x\a.pdf" becomes "a.pdf"; a name
            // like ".." still resolves to the parent folder and is rejected by the check below.
            string candidate = Path.GetFullPath(Path.Combine(directory, Path.GetFileName(name ?? string.Empty)));
            if (!string.Equals(Path.GetDirectoryName(candidate), directory, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(MelnoTec.Common.Translator._("Invalid attachment file name."));
            }
            return candidate;
        }

        private string CheckFileName(string fileName)
        {
            if (File.Exists(fileName))
            {
                // If "a.pdf" exists, this tries "a(1).pdf", then "a(2).pdf", and so on until a
                // free name is found.
                int i = 0;
                string fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
                string extension = Path.GetExtension(fileName);
                string path = Path.GetDirectoryName(fileName);
                do
                {
                    i++;
                    fileName = Path.Combine(path, fileNameOnly + "(" + i + ")" + extension);
                } while (File.Exists(fileName));
            }

            return fileName;
        }

        private void SaveAs()
        {
            string folderLastUsed = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			var saveFileDialog = new SaveFileDialog
			{
				Title =MelnoTec.Common.Translator._("Сохранить"),
				InitialDirectory = folderLastUsed,
				FileName = System.IO.Path.Combine(folderLastUsed, Name),
			};
			if (saveFileDialog.ShowDialog() == true)
			{
                try
                {
				    // Write errors are only logged, so the user sees no message.
				    WriteTo(saveFileDialog.FileName);
                }
                catch (Exception e)
                {
                    Common.Logging.WriteError(e.Message);
                }
            }
		}

		// File types that run code when the shell opens them; opening one asks first.
		private static readonly string[] s_executableExtensions =
		{
			".asp", ".bat", ".java", ".cmd", ".exe", ".com", ".scr", ".pif", ".cpl", ".msi", ".msp", ".msc",
			".vb", ".vbs", ".vbe", ".js", ".jse", ".ws", ".wsf", ".wsc", ".wsh", ".ps1", ".psm1", ".hta",
			".jar", ".lnk", ".reg", ".inf", ".scf", ".sct", ".application"
		};

		internal static bool IsExecutable(string path)
		{
			var extension = Path.GetExtension(path);
			// The comparison ignores case, so ".EXE" matches; a path with no extension yields an
			// empty string that matches no entry.
			return Array.Exists(s_executableExtensions, e => e.Equals(extension, StringComparison.InvariantCultureIgnoreCase));
		}

		private ProcessStartInfo GetOpenDocumentInfo(string path)
		{
			bool saveFile = false;
            bool clearVerb = false;

            if (IsExecutable(path))
			{
				// Declining returns null, so Open starts nothing, although the file has already
				// been written.
				if (MelnoTec.Common.WPF.Message.Question(null, MelnoTec.Common.Translator._("Файл  [b]{0}[/b] cодержит вредоносный код. Открыть?", Name)) != MessageBoxResult.Yes)
					return null;

				// With saveFile set, the shell launch below is kept even when no verb is chosen.
				saveFile = true;
			}

			ProcessStartInfo ps = new ProcessStartInfo(path)
            {
                UseShellExecute = true,
            };

            var items = FileTypeRegistry.GetOpenWithHandlers(path);
			// Verbs are preferred in the order open, view, edit.
			if (items.Contains("open"))
				ps.Verb = "open";
			else if (items.Contains("view"))
				ps.Verb = "view";
			else if (items.Contains("edit"))
				ps.Verb = "edit";
			else
				ps.Verb = null;

            // When a runas handler exists, the verb is cleared and clearVerb keeps the shell's
            // default action instead of the Notepad fallback.
            if (items.Contains("runas"))
            {
                clearVerb = true; 
                ps.Verb = null;
            }
                
        

            // Notepad is used only when no verb was chosen and neither flag is set; the path is
            // quoted so that spaces survive as one argument.
            if (ps == null || (string.IsNullOrEmpty(ps.Verb) && !saveFile && !clearVerb))
			{
				string notepad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "notepad.exe");
				string arguments = "\"" + path + "\"";
				ps = new ProcessStartInfo(notepad, arguments);
			}

			return ps;
		}
	}
