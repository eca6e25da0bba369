/*
 * Provides open, open-with, save-as and copy actions for the page currently shown in a PDF
 * preview. The open, open-with and save-as commands extract that page from the source PDF into a
 * single-page PDF in the temp folder. The extracted file is cached by page number, and the command
 * is handed on to the resulting TempPreviewFile. Copy instead passes this provider to
 * AttachmentDragDrop. Page numbers from the preview model are 1-based.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class PreviewFileActions : IFileActionProvider
{
    PreviewModelBase _previewModel;
    string _filename;
    string _attachmentName;

    /// <summary>
    /// Extracted page files keyed by the preview's 1-based page number. Entries live as long as
    /// this object and are not cleared by UpdateFilename.
    /// </summary>
    Dictionary<int, TempPreviewFile> _cachedPages = new Dictionary<int, TempPreviewFile>();
    
    private readonly ICommand<IParentWindow> _openCommand;
    private readonly ICommand<IParentWindow> _openWithCommand;
    private readonly ICommand<IParentWindow> _saveAsCommand;
    private readonly ICommand<IParentWindow> _copyCommand;

    public ICommand<IParentWindow> OpenCommand { get { return _openCommand; } }
    public ICommand<IParentWindow> OpenWithCommand { get { return _openWithCommand; } }
    public ICommand<IParentWindow> SaveAsCommand { get { return _saveAsCommand; } }
    public ICommand<IParentWindow> CopyCommand { get { return _copyCommand; } }


    private PreviewFileActions(PreviewModelBase previewModel, string filename, string attachmentName)
    {
        _previewModel = previewModel;
        _filename = filename;
        _attachmentName = attachmentName;
        _openCommand = SaveCommand.Create<IParentWindow>(ExecuteOpen, null);
        _openWithCommand = SaveCommand.Create<IParentWindow>(ExecuteOpenWith, null);
        _saveAsCommand = SaveCommand.Create<IParentWindow>(ExecuteSaveAs, null);
        _copyCommand = SaveCommand.Create<IParentWindow>(ExecuteCopy, null);
    }

    public static PreviewFileActions Create(PreviewModelBase previewModel, string filename, string attachmentName)
    {
        try
        {
            // Without an attachment name, the file name part of the source path is used to name
            // page files.
            return new PreviewFileActions(previewModel, filename, attachmentName ?? System.IO.Path.GetFileName(filename));
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
        return null;
    }


    private TempPreviewFile CreateCurrentPageFile()
    {            
        // A page that was already extracted is reused instead of writing another temp file.
        if (_cachedPages.ContainsKey(_previewModel.CurrentPage))
            return _cachedPages[_previewModel.CurrentPage];

        //Create filename
        var FilePrefix = Path.GetFileNameWithoutExtension(GetCurrentFilename());
        var FileExtension = Path.GetExtension(GetCurrentFilename());
        string filename;
        do
        {
            // Appends four random hex digits to the page name and retries until no file of that
            // name exists in the temp folder, so "Report_0003.pdf" becomes, for example,
            // "Report_0003_1A2F.pdf". The upper bound of Next is exclusive, so the suffix ranges
            // from 0000 to FFFE.
            filename = $"{FilePrefix}_{string.Format("{0:X4}", new Random().Next(0, 0xFFFF))}{FileExtension}";

        } while (File.Exists(Path.GetTempPath() + filename));

        var targetPath = Path.GetTempPath() + filename;
        try
        {
            // A current page of 0 or less, or one beyond the document's page count, is treated as
            // an error.
            var pageIndex = _previewModel.CurrentPage - 1;
            if (pageIndex < 0)
            {
                throw new Exception("Aktuelle Seite wurde nicht gefunden. Aktuelle Seite: " + _previewModel.CurrentPage);
            }
            using (var processor = new DevExpress.Pdf.PdfDocumentProcessor())
            {
                processor.LoadDocument(_filename);

                var document = processor.Document;
                var pages = document.Pages;

                if (pageIndex >= pages.Count)
                {
                    throw new Exception("Aktuelle Seite wurde nicht gefunden. Aktuelle Seite: " + _previewModel.CurrentPage);
                }
                // The target document is built while the source processor is still open, so the
                // copied page comes from a loaded document.
                using (var saveProcessor = new DevExpress.Pdf.PdfDocumentProcessor())
                {
                    saveProcessor.CreateEmptyDocument(targetPath);
                    saveProcessor.Document.Pages.Add(pages[pageIndex]);
                }
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);

            // On failure any partly written file is removed, the user sees an error box, and null
            // is returned without caching, so the next call tries again.
            if (File.Exists(targetPath))
                try
                {
                    File.Delete(targetPath);
                }
                catch { };

            MelnoTec.Common.WPF.Message.ErrorBox(null, "Seite konnte nicht geöffnet werden.\r\n Meldung: " + ex.Message + "\r\nBitte kontaktieren Sie den MelveVo-Support.");
            return null;
        }
        // Only page files that were written successfully are registered with the helper.
        MelnoTec.DMS.ClientPlugin.Preview.PreviewPlugin.MelveVoHelper.AddTempFile(targetPath);

        return _cachedPages[_previewModel.CurrentPage] = new TempPreviewFile(targetPath, filename);
    }

    /// <summary>
    /// Gets the filename of the current page
    /// </summary>
    /// <returns></returns>
    private string GetCurrentFilename()
    {
        // For example, attachment "Report.pdf" on page 12 gives "Report_0012.pdf"; page numbers
        // above 9999 get more digits.
        return Path.GetFileNameWithoutExtension(_attachmentName) + "_" + _previewModel.CurrentPage.ToString("0000") + Path.GetExtension(_attachmentName);
    }


    /// <summary>
    /// Gets the current FileInformation
    /// </summary>
    /// <returns></returns>
    public FileInformation GetFileInfo()
    {
        var fileInfo = new FileInformation();
        fileInfo.Filename = GetCurrentFilename();
        // Length is filled in only if the current page was already extracted; this method never
        // extracts it.
        if (_cachedPages.ContainsKey(_previewModel.CurrentPage))
        {
            fileInfo.Length = _cachedPages[_previewModel.CurrentPage].GetFileInfo().Length;
        }
        return fileInfo;
    }
    /// <summary>
    /// Updates the current filename
    /// </summary>
    /// <param name="filename">New filename</param>
    public void UpdateFilename(string filename)
    {
        _attachmentName = filename;
    }

    public System.IO.Stream OpenStream()
    {
        // Returns null when the page could not be extracted.
        return CreateCurrentPageFile()?.OpenStream();
    }

    private void ExecuteOpen(IParentWindow parentWindow)
    {
        CreateCurrentPageFile()?.OpenCommand?.Execute(parentWindow);
    }
    private void ExecuteOpenWith(IParentWindow parentWindow)
    {
        CreateCurrentPageFile()?.OpenWithCommand?.Execute(parentWindow);
    }
    private void ExecuteSaveAs(IParentWindow parentWindow)
    {
        CreateCurrentPageFile()?.SaveAsCommand?.Execute(parentWindow);
    }
    private void ExecuteCopy(IParentWindow parentWindow)
    {
        // Passes this provider rather than an extracted page file, so no extraction happens here.
        AttachmentDragDrop.CopyFiles(this, parentWindow);
    }
}
