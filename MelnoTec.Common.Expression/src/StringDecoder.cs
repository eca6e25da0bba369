using System.Resources;

/// <summary>
/// The missing member of StringDecoder. The resource that holds this assembly's hidden strings was
/// not shipped and nothing is decoded here: a string that is not in the cache stops its caller with
/// an exception.
/// </summary>
static partial class StringDecoder
{
	private static string DecodeUncached(int id, bool store)
	{
		throw new MissingManifestResourceException("Hidden string " + id + " is not available: its resource was not shipped.");
	}
}
