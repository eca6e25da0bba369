/*
 * Loads a whole file as text into Text for display, with paging turned off.
 */
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models
{
    internal class PlainTextPreviewModel : PreviewModelBase
    {
        public string Text { get; }

        public override bool CanChangePage => false;

        public PlainTextPreviewModel(API.IPreviewInfo info) 
            : base(info)
        {
            // ReadAllText reads the entire file into memory at construction time, using
            // byte-order-mark detection for the encoding.
            Text = File.ReadAllText(info.Uri.LocalPath);
        }
    }
}
