/*
 * Internal enums for Office target applications, action options, configuration change states,
 * credential object kinds and process states.
 */
using System;
using System.Reflection;

namespace MelnoTec.BAF.Connection.ServerV1
{
	/// <summary>
	/// Powers of two under Flags, so Word | Excel gives 3 and HasFlag tests single bits.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	[Flags]
	enum ActionApplication
	{
		None = 0,
		Word = 1,
		Excel = 2,
		PowerPoint = 4,
		Outlook = 8
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	[Flags]
	enum ActionFlags
	{
		None = 0,
		MultiFile = 1,
		ApplyToMail = 2,
		SaveAsMsg = 4,
		ApplyToAttachment = 8,
		SaveAttachments = 16
	}

	/// <summary>
	/// Sequential values, not bit flags: one state per item.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	enum ConfChangeState
	{
		Unchanged = 0,
		Create = 1,
		Edit = 2,
		Delete = 3
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	enum CredObjectType
	{
		Unknown = 0,
		User = 1,
		Group = 2,
		VirtualGroup = 3
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	enum ProcessState
	{
		Unavailable = 0,
		Stopped = 1,
		Starting = 2,
		Running = 3,
		Stopping = 4,
		Error = 5
	}
}
