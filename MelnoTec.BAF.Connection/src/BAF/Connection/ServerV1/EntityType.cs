/*
 * Internal enum that tells a user entry (0) from a group entry (1).
 */
using System.Text.Json;

namespace MelnoTec.BAF.Connection.ServerV1
{
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	enum EntityType
	{
		User = 0,
		Group = 1
	}
}
