using System;
using System.Reflection;

namespace MelnoTec.BAF.Connection
{
	/// <summary>
	/// Flag values are powers of two so several Office applications can be combined, for example
	/// Word | Excel gives 3.
	/// </summary>
	[Flags]
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public enum ActionApplication
	{
		None = 0,
		Word = 1,
		Excel = 2,
		PowerPoint = 4,
		Outlook = 8
	}

	/// <summary>
	/// Bits combine freely; MultiFile | SaveAsMsg gives 5. None is zero and means no option is set.
	/// </summary>
	[Flags]
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public enum ActionFlags
	{
		None = 0,
		MultiFile = 1,
		ApplyToMail = 2,
		SaveAsMsg = 4,
		ApplyToAttachment = 8,
		SaveAttachments = 16,
		ApplyMail = ApplyToMail,
		ApplyAttachment = ApplyToAttachment
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public enum ConfChangeState
	{
		/// <summary>
		/// Unchanged
		/// </summary>
		Unchanged = 0,

		/// <summary>
		/// Create
		/// </summary>
		Create = 1,

		/// <summary>
		/// Edit
		/// </summary>
		Edit = 2,

		/// <summary>
		/// Delete
		/// </summary>
		Delete = 3,

		ADDED = Create,
		MODIFIED = Edit,
		DELETED = Delete
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public enum CredObjectType
	{
		Unknown = 0,
		User = 1,
		Group = 2,
		VirtualGroup = 3,
		Custom = 4,
		UsernamePasswordCredentials = 5,
		Certificate = 6,
		Folder = 7,
		DomainGroup = 8,
		SpecialGroup = VirtualGroup,
		Task = Custom,
		UserGroup = Group
	}

	/// <summary>
	/// Unlike the other enums, renaming is excluded here, so member names survive as written and
	/// must not be changed lightly.
	/// </summary>
	[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public enum ProcessState
	{
		/// <summary>
		/// Process is not running
		/// </summary>
		Unavailable = 0,

		/// <summary>
		/// Process has been stopped
		/// </summary>
		Stopped = 1,

		/// <summary>
		/// Process is starting
		/// </summary>
		Starting = 2,

		/// <summary>
		/// Process is running
		/// </summary>
		Running = 3,

		/// <summary>
		/// Process is stopping
		/// </summary>
		Stopping = 4,

		/// <summary>
		/// Process has stopped because of an error
		/// </summary>
		Error = 5,

		UNKNOWN = Unavailable,
		Created = Unavailable,
		STOPPED = Stopped,
		STARTING = Starting,
		RUNNING = Running,
		STOPPING = Stopping,
		ERROR = Error,
		HasError = Error
	}
}
