using System.Resources;

/// <summary>
/// The integrity key that StringDecryptor mixes into its key. It belongs to the hidden-string
/// machinery, whose resource was not shipped: StringDecryptor stops at the missing resource before
/// it asks for this key, and no key is computed here.
/// </summary>
internal static class IntegrityCheck
{
    internal static long fb()
    {
        throw new MissingManifestResourceException("The string resource of MelnoTec.ERP.Util was not shipped.");
    }
}
