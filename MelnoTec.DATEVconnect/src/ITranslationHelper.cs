/*
 * Declares one member that takes a key with format arguments and returns a string.
 */
namespace MelnoTec.DATEVconnect
{
    public interface ITranslationHelper
    {
        string _(string key, params object[] args);
    }
}
