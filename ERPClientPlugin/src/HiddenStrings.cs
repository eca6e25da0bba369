// The classes under which 026 reads its hidden strings (w.bcm, r.bcm, x7bcd4bc31939abb6.yc24984f31663b004): they
// were not shipped, nor was the resource behind them. Each answers as 009's StringResolver.Lookup, which decodes
// nothing here (no resource): a job whose path needs such a string stops there.
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class w
    {
        internal static string bcm(int id) => StringResolver.Lookup(id);
    }

    /// <summary>
    /// The parameter that marks a tag-mode reference field in a dialog layout's field info; it stood
    /// as the hidden string -643556317 (read as tr._(id) where the layout adds it).
    /// </summary>
    internal static class E5
    {
        internal static string PARAM_NAME_PICKER_TAGMODE => w.bcm(-643556317);
    }
}

namespace rg
{
    internal static class r
    {
        internal static string bcm(int id) => StringResolver.Lookup(id);
    }
}

namespace MelnoTec.Common
{
    internal static class i18n6f75
    {
        internal static class x7bcd4bc31939abb6
        {
            internal static string yc24984f31663b004(int id) => StringResolver.Lookup(id);
        }
    }
}
