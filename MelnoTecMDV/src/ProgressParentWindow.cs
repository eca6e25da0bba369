/*
 * Pairs a progress status with a parent window: the progress also goes to the base window class,
 * and both are exposed through read-only properties.
 */
using System;
using MelnoTec.SME.GUI.Progress;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Forms;
using MelnoTec.Common;

namespace TorroNix
{
	class ProgressParentWindow : WindowParentWindow, IProgressParentWindow
	{
		IParentWindow parent;
		readonly IProgressStatus progress;

		/// <summary>
		/// The same progress object is given to the base constructor and kept here, so Progress
		/// returns it.
		/// </summary>
		public ProgressParentWindow(IProgressStatus progress, IParentWindow parent)
			: base(progress)
		{
			this.progress = progress;
			this.parent = parent;
		}

		public IProgressStatus Progress { get { return this.progress; } }
		public IParentWindow Parent { get { return this.parent; } }
	}
}
