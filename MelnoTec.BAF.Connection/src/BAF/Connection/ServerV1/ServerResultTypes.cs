/*
 * Internal result codes for initialization, package import and general server requests.
 */
using System.Reflection;

namespace MelnoTec.BAF.Connection.ServerV1
{
	/// <summary>
	/// Zero is Ok, so an unset field of this type reads as success.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	enum InitializeResultType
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
	/// Zero is Unknown, which an unset value of this type also reads as.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	enum ImportErrorType
	{
		Unknown = 0,
		IncompatiblePackage = 1,
		CurrentVersionInstalled = 2,
		NewerVersionInstalled = 3,
		InvalidPackageSignature = 4,
		InvalidPackageFile = 5,
		PackageFileMissing = 6
	}

	/// <summary>
	/// Named codes run 0 to 22; a larger cast integer, such as 23, has no named member and prints
	/// as its number.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	enum RequestResultType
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
		NotCreateRootDir = 22
	}
}
