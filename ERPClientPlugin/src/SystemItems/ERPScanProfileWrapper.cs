/*
 * Pairs an ERP scan profile with a flag for whether it is enabled in the view; both values can be
 * changed after construction.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
	internal class ERPScanProfileWrapper
	{
		private ERPScanProfile scanProfile;
		private bool enabledInView;

		public ERPScanProfileWrapper(ERPScanProfile profile, bool enabled)
		{
			this.ScanProfile = profile;
			this.EnabledInView = enabled;
		}

		public ERPScanProfile ScanProfile
		{
			get { return scanProfile; }
			set { scanProfile = value; }
		}

		public bool EnabledInView
		{
			get { return enabledInView; }
			set { enabledInView = value; }
		}
	}
}
