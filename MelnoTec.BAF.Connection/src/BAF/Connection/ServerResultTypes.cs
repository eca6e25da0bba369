namespace MelnoTec.BAF.Connection
{
	/// <summary>
	/// Numeric values are what travel between client and server, so existing members must keep
	/// their numbers and new ones take unused values.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public enum InitializeResultType
	{
		Ok = 0,
		AlreadyInitialized = 1,
		InvalidClientVersion = 2,
		InternalError = 3,
		PermissionDenied = 4,
		InvalidAPIKey = 5,
		InvalidAPIKeyChallenge = 6
	}

	/// <summary>
	/// Values mirror the internal ServerV1 ImportErrorType one for one; keep both lists in step
	/// when adding a member.
	/// </summary>
	public enum ImportErrorType
	{
		Unknown = 0,					// Unknown error
		IncompatiblePackage = 1,		// The package is not compatible with this server installation
		CurrentVersionInstalled = 2,	// The same version as the package is already installed
		NewerVersionInstalled = 3,		// The package is older than the one already installed
		InvalidPackageSignature = 4,	// Invalid or missing package signature
		InvalidPackageFile = 5,			// The package file is corrupt
		PackageFileMissing = 6			// The package file doesn't exists
	}

	/// <summary>
	/// Keep every number stable, since callers compare results against these values; Ok is zero, so
	/// a default value reads as success.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public enum RequestResultType
	{
		Ok = 0,
		Failed = 1,
		DBError = 2,
		InitializeError = 3,
		NotInitialized = 4,
		InvalidId = 5,
		InvalidData = 6,
		InternalError = 7,
		NotAuthenticated = 8,
		DMSError = 9,
		SecondFactorRequired = 10,
		ItemLocked = 11,
		NotLocked = 12,
		InvalidState = 13,
		PermissionDenied = 14,
		InvalidResource = 15,
		PackageNotLicensed = 16,
		InvalidApplicationPackage = 17,
		ActiveInstallation = 18,
		InvalidApplication = 19,
		RootDirNotEmpty = 20,
		RootDirCredentialsMissing = 21,
		NotCreateRootDir = 22,
		LuceneError = 23
	}
}
