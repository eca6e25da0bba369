/*
 * Event data for a two-factor prompt. IsInitial is fixed at construction, and handlers set Code or
 * Cancel.
 */
using System;

namespace MelnoTec.ERP.Connection
{
	public class TwoFactorEventArgs : EventArgs
	{
		public bool IsInitial { get; }

		public string Code { get; set; }

		public bool? Cancel { get; set; }

		public TwoFactorEventArgs(bool isInitial)
		{
			IsInitial = isInitial;
		}
	}
}
