/*
 * Defines named permissions with translated display names that the editor turns into rule lines,
 * grouped into fixed sets for the contexts in which rights are edited.
 */
using MelnoTec.DMS.ClientPlugin.Base.Credentials;
using MelnoTec.Common;
using MelnoTec.SME.GUI.Models;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	public class CredPermissionInfo : CredentialInfo
	{
		public CredPermissionInfo()
		{
		}

		/// <summary>
		/// With a single line, the editor pre-allows it on add regardless of InitialAllow.
		/// </summary>
		public static CredPermissionInfo[] AppManagementInfo = new[] {
			new CredPermissionInfo { DisplayName = tr._("Hat Zugriff"), Name = "_app" }			
		};

		/// <summary>
		/// These static arrays and their entries are shared by every caller.
		/// </summary>
		public static CredPermissionInfo[] NoAppManagementInfo = new[] {
			new CredPermissionInfo { DisplayName = tr._("Hat Zugriff"), Name = "_app" },
			new CredPermissionInfo { DisplayName = tr._("Kann Bearbeiten"), Name = "_allow_insert" },
			new CredPermissionInfo { DisplayName = tr._("Kann Löschen"), Name = "_allow_delete" }
		};

		public static CredPermissionInfo[] ApplicationManagementInfo = new[] {
			new CredPermissionInfo { DisplayName = tr._("Kann Bearbeiten"), Name = "_allow_insert" },
			new CredPermissionInfo { DisplayName = tr._("Kann Löschen"), Name = "_allow_delete" }
		};

		/// <summary>
		/// The editor reads this only when several lines exist.
		/// </summary>
		public bool InitialAllow { get; set; }	// used to determine default assignments only

		/// <summary>
		/// Builds new instances on each call; only _grouping is pre-allowed for a newly added
		/// entity.
		/// </summary>
		public static CredPermissionInfo[] ViewGroupInfo(ERPConnection conn)
		{
			return new[] {
				new CredPermissionInfo { DisplayName = tr._("Unterteilung"), Name = "_grouping", InitialAllow = true },
				new CredPermissionInfo { DisplayName = tr._("Gruppenkopf anzeigen"), Name = "_group_footer" }
			};
		}

		/// <summary>
		/// Unlike the static arrays, each read returns new instances.
		/// </summary>
		public static CredPermissionInfo[] TableInfo
		{
			get 
			{
				return new[] {
					new CredPermissionInfo { DisplayName = tr._("Zugriff für Benutzer zulassen"), Name = "_use_access" },
					new CredPermissionInfo { DisplayName = tr._("Zugriff verwehren"), Name = "_no_access" }
				};
			}
		}
	}
}
