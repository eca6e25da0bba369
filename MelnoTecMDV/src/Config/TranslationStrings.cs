namespace TorroNix.Config
{
    /// <summary>Texts the configuration pages translate in several places.</summary>
    internal static class TranslationStrings
    {
        public const string Error = "Error";
    }
}
