/*
 * Describes a dashboard entry's actions as one main action plus a list of further ones;
 * AdditionalActions stays null when the JSON omits its key.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class DashboardEntryData
	{
		[JsonPropertyName("mainAction")]
		public DashboardEntryAction MainAction { get; set; }

		[JsonPropertyName("additionalActions")]
		public List<DashboardEntryAction> AdditionalActions { get; set; }
	}
}
