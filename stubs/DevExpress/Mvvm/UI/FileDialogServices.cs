// Stand-in for DevExpress (DevExpress.Mvvm.UI): the open and save file dialog services that a view registers with its
// view model; they show the Microsoft.Win32 file dialogs over the window the view is in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    public abstract class FileDialogServiceBase : ServiceBase, IFileDialogServiceBase
    {
        protected FileDialogServiceBase()
        {
            Reset();
        }

        public bool CheckFileExists { get; set; }
        public bool AddExtension { get; set; }
        // AutoUpgradeEnabled, ShowHelp and SupportMultiDottedExtensions have no counterpart in the Win32 dialogs of WPF.
        public bool AutoUpgradeEnabled { get; set; }
        public bool CheckPathExists { get; set; }
        public bool DereferenceLinks { get; set; }
        public string InitialDirectory { get; set; }
        public bool RestoreDirectory { get; set; }
        public bool ShowHelp { get; set; }
        public bool SupportMultiDottedExtensions { get; set; }
        public string Title { get; set; }
        public bool ValidateNames { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }

        public virtual void Reset()
        {
            AddExtension = true;
            AutoUpgradeEnabled = true;
            CheckPathExists = true;
            DereferenceLinks = true;
            ValidateNames = true;
            RestoreDirectory = false;
            ShowHelp = false;
            SupportMultiDottedExtensions = false;
            InitialDirectory = string.Empty;
            Title = string.Empty;
            Filter = string.Empty;
            FilterIndex = 1;
        }

        // Shows the dialog with the settings above over the view's window; fileOK may cancel the chosen file(s).
        protected bool ShowCore(Microsoft.Win32.FileDialog dialog, Action<CancelEventArgs> fileOK, string directoryName)
        {
            dialog.AddExtension = AddExtension;
            dialog.CheckFileExists = CheckFileExists;
            dialog.CheckPathExists = CheckPathExists;
            dialog.DereferenceLinks = DereferenceLinks;
            dialog.ValidateNames = ValidateNames;
            dialog.RestoreDirectory = RestoreDirectory;
            dialog.InitialDirectory = string.IsNullOrEmpty(directoryName) ? InitialDirectory : directoryName;
            dialog.Title = Title;
            dialog.Filter = Filter;
            dialog.FilterIndex = FilterIndex;
            if (fileOK != null)
                dialog.FileOk += (sender, e) => fileOK(e);
            var owner = AssociatedObject as Window ?? (AssociatedObject != null ? Window.GetWindow(AssociatedObject) : null);
            if (dialog.ShowDialog(owner) != true)
                return false;
            FilterIndex = dialog.FilterIndex;
            return true;
        }
    }

    public class OpenFileDialogService : FileDialogServiceBase, IOpenFileDialogService
    {
        public bool Multiselect { get; set; }
        public IFileInfo File => Files.FirstOrDefault();
        public IEnumerable<IFileInfo> Files { get; private set; } = new IFileInfo[0];

        public override void Reset()
        {
            base.Reset();
            CheckFileExists = true;
            Multiselect = false;
        }

        public bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = Multiselect };
            if (!ShowCore(dialog, fileOK, directoryName))
                return false;
            Files = dialog.FileNames.Select(name => (IFileInfo)new FileInfoWrapper(name)).ToList();
            return true;
        }
    }

    public class SaveFileDialogService : FileDialogServiceBase, ISaveFileDialogService
    {
        public bool CreatePrompt { get; set; }
        public bool OverwritePrompt { get; set; }
        public string DefaultExt { get; set; }
        public string DefaultFileName { get; set; }
        public IFileInfo File { get; private set; }

        public override void Reset()
        {
            base.Reset();
            CheckFileExists = false;
            CreatePrompt = false;
            OverwritePrompt = true;
            DefaultExt = string.Empty;
            DefaultFileName = string.Empty;
        }

        public bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName, string fileName)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                CreatePrompt = CreatePrompt,
                OverwritePrompt = OverwritePrompt,
                DefaultExt = DefaultExt,
                FileName = string.IsNullOrEmpty(fileName) ? DefaultFileName : fileName,
            };
            if (!ShowCore(dialog, fileOK, directoryName))
                return false;
            File = new FileInfoWrapper(dialog.FileName);
            return true;
        }
    }

    /// <summary>A file chosen in a file dialog.</summary>
    public class FileInfoWrapper : IFileInfo
    {
        readonly FileInfo fileInfo;

        public FileInfoWrapper(string fileName)
        {
            fileInfo = new FileInfo(fileName);
        }

        public string Name => fileInfo.Name;
        public string DirectoryName => fileInfo.DirectoryName;
        public long Length => fileInfo.Length;
        public bool Exists => fileInfo.Exists;
        public FileAttributes Attributes => fileInfo.Attributes;
        public Stream OpenRead() => fileInfo.OpenRead();
    }
}
