/*
 * Describes one permission that a rule row can allow or deny, adding InitialAllow, which
 * CredEditModel uses to allow that permission by default on newly added rules; the static arrays
 * are one-entry permission sets.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.BAF.Apps;

namespace MelnoTec.DMS.ClientPlugin.BAF.Models
{
	public class CredPermissionInfo : MelnoTec.DMS.ClientPlugin.Base.Credentials.CredentialInfo
	{
        public CredPermissionInfo() : base()
        {
        }

        public static CredPermissionInfo[] AppManagementInfo = new CredPermissionInfo[] {
				new CredPermissionInfo(){DisplayName = tr._("Programm öffnen"), Name = AppAccess.Open},
            };

        public static CredPermissionInfo[] ApplicationInfo = new CredPermissionInfo[] {
				new CredPermissionInfo(){DisplayName = tr._("Dateneinsicht/Ansehen"), Name = AppAccess.View},
            };

        public bool InitialAllow { get; set; }
	}
}
