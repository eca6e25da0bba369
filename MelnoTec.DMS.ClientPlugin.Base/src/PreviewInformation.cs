/*
 * Describes what a preview shows: the document URI plus optional commands, selections and
 * highlighting. Commands and highlighting can be replaced later, and replacing the highlighting
 * raises HighlightingUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{


    public class PreviewInformation : IPreviewInfo
    {
        public event EventHandler HighlightingUpdated;

        public PreviewInformation(
			Uri uri, 
			IEnumerable<IPreviewAction> commands = null,
			IEnumerable<IPreviewSelection> selection = null, 
			IHighlighting highlighting = null)
        {
            Uri = uri;
            Commands = commands;
            Selection = selection;
			Highlighting = highlighting;
        }

        /// <summary>
        /// Parses the URI with new Uri, which throws UriFormatException on invalid text. This form
        /// leaves Highlighting null.
        /// </summary>
        public PreviewInformation(
			string uri, 
			IEnumerable<IPreviewAction> commands = null,
            IEnumerable<IPreviewSelection> selection = null,
			string filename = null) : this(new Uri(uri), commands, selection)
        {
			FileName = filename;
        }

        public Uri Uri { get; }

		public string FileName { get; }

        public IEnumerable<IPreviewAction> Commands { get; private set; }

		public IEnumerable<IPreviewSelection> Selection { get; }

		public IHighlighting Highlighting { get; private set; }

        public void UpdateCommands(IEnumerable<IPreviewAction> updateContent)
        {
            // A null update becomes an empty sequence. Before any update, Commands keeps what the
            // constructor received, which may be null.
            Commands = updateContent ?? Enumerable.Empty<IPreviewAction>();
        }

        public void UpdateHighlighting(IHighlighting updateContent)
        {
            Highlighting = updateContent;
            // Raised after the assignment so handlers see the new value, even when it is null or
            // unchanged.
            HighlightingUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
