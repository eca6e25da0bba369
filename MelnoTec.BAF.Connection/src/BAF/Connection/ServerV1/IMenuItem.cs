/*
 * Internal menu entry contract whose four string properties carry JsonIgnore, so System.Text.Json
 * skips them when serializing this type.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.BAF.Connection.ServerV1
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	interface IMenuItem
	{
		[JsonIgnore]
		string Id { get; set; }

		[JsonIgnore]
		string Name { get; set; }

		[JsonIgnore]
		string Icon { get; set; }

		[JsonIgnore]
		string Url { get; set; }
	}
}
