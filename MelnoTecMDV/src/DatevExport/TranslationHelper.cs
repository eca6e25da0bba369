using MelnoTec.Common;
using MelnoTec.DATEVconnect;

namespace TorroNix.DatevExport
{
    /// <summary>The DATEV library's texts through the client's translation catalogue.</summary>
    internal class TranslationHelper : ITranslationHelper
    {
        public string _(string key, params object[] args) => tr._(key, args);
    }
}
