/*
 * Event data for a view export, giving the export type and whether to ask for a file and open it.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	public class PerformViewExportEventArgs : EventArgs
	{
		public PerformViewExportEventArgs(ViewExportType type, bool askForFile, bool openFile)
		{
			Type = type;
			AskForFile = askForFile;
			OpenFile = openFile;
		}

		public ViewExportType Type { get; private set; }

		public bool AskForFile { get; private set; }

		public bool OpenFile { get; private set; }
	}
}
