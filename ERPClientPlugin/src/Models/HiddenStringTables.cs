using MelnoTec.Common;

// The other forms under which 026 reads hidden strings by number: MSG.tr + id (the designer's DMS permission
// editor), Translator.Instance.Translate(id) (the calendar view), _(id, args) (scheduled actions) and the short
// renamed class K (K.K<id>, the list screen's toolbar texts). Like
// HiddenStrings.cs they answer as 009's StringResolver.Lookup, which decodes nothing here (no resource): a job
// whose path needs such a string stops there.
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal sealed class MSG
    {
        internal static readonly MSG tr = new MSG();

        public static string operator +(MSG table, int id) => StringResolver.Lookup(id);
    }

    internal static class K
    {
        internal static string K2515 => StringResolver.Lookup(2515);
        internal static string K2536 => StringResolver.Lookup(2536);
        internal static string K3369 => StringResolver.Lookup(3369);
        internal static string K3529 => StringResolver.Lookup(3529);
    }

    internal static class HiddenStringTables
    {
        internal static string Translate(this ITranslation translation, int id) => StringResolver.Lookup(id);

        internal static string _(int id, params object[] args) => string.Format(StringResolver.Lookup(id), args);
    }
}
