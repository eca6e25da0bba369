/*
 * Menu entry contract of string properties: id, name, icon, URL and owning application id.
 */
using System.Reflection;
namespace MelnoTec.BAF.Connection
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public interface IMenuItem
	{
		string Id { get; set; }
		string Name { get; set; }
		string Icon { get; set; }
		string Url { get; set; }
		string ApplicationId { get; set; }
	}
}
