using System;
using System.ComponentModel;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
	/// <summary>
	/// A <see cref="ParentWindow"/> the client can show, activate and close, with the window's
	/// life-cycle events; derived classes report them through the On... methods.
	/// </summary>
	internal abstract class ParentWindowEx : ParentWindow, IParentWindowEx
	{
		public event EventHandler Closed;
		public event CancelEventHandler Closing;
		public event EventHandler Activated;
		public event EventHandler Deactivated;

		public abstract string Type { get; }

		public virtual bool Visible => true;

		public virtual bool IsFocussed => false;

		public virtual bool CanFocus => Visible;

		public abstract void Activate();

		public abstract void Show();

		public abstract void Close();

		public virtual bool CanClose() => true;

		protected void OnClosed()
		{
			Closed.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// Asks the Closing handlers; true when one of them cancels.
		/// </summary>
		protected bool OnClosing()
		{
			var args = new CancelEventArgs();
			Closing?.Invoke(this, args);
			return args.Cancel;
		}

		protected void OnActivated()
		{
			Activated.Raise(this, EventArgs.Empty);
		}

		protected void OnDeactivated()
		{
			Deactivated.Raise(this, EventArgs.Empty);
		}
	}
}
