/// <summary>
/// Hidden strings of the desktop client and of PEMEncodedKey, looked up by id. They are kept in
/// the resource StringResolver reads (not shipped), so a lookup resolves nothing here.
/// </summary>
internal static class ap
{
    internal static string atn(int id) => StringResolver.Lookup(id);
}
