using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using System;
using System.IO;

/// <summary>
/// Represents the attachment is a pdf attachment
/// </summary>
internal sealed class PdfAttachmentWrapper : AttachmentBase
{
    private readonly byte[] _data;

    /// <summary>
    /// The data is captured once at construction, and every copy writes the same bytes.
    /// </summary>
    public PdfAttachmentWrapper(DevExpress.Pdf.PdfFileAttachment pdfAttachment) : base(pdfAttachment.FileName)
    {
        _data = pdfAttachment.Data;
    }
    /// <summary>
    /// Read the data
    /// </summary>
    /// <returns>Byte array</returns>
    private byte[] ReadData()
    {
        return _data;
    }

  
    /// <summary>
    /// Copies the attachement to the target path
    /// </summary>
    /// <param name="targetPath">target path where the file should be saved</param>
    public override void CopyToPath(string targetPath)
    {
        // FileMode.Create overwrites an existing file at targetPath.
        using (FileStream fileStream = File.Open(targetPath, FileMode.Create))
        using (BinaryWriter bw = new BinaryWriter(fileStream))
        {
            bw.Write(ReadData());
        }
    }
}
